/*
 * Builds a read-only view of a user's profile from server JSON, filling in blank text from default
 * messages in the message-type master. Comment falls back to the master default when read, and
 * SeparateComment and ImplodeComment split that text and join it back together.
 */
using System.Collections.Generic;
using jp_co_norterix_data;
using UnityEngine;

namespace VelteRo {
	public class ClientUser {
		private string name_;
		private string profile_;
		private Dictionary<string, string> comment_ = new Dictionary<string, string>();
        public int user_id { get; private set; }
        public Dictionary<int, int> avatar { get; private set; }

		public ClientUser(JSON2Object json) {
			MMessageType m_MessageType = MasterData.Get().mMessageType;
			user_id = json.getInt("user_id");
			string name = json.getString("name");
			string profile = json.getString("profile");
			// Only an exact empty string is replaced by the default message.
			name_ = string.Empty != name ? name : m_MessageType.GetUserName().default_message;
			profile_ = string.Empty != profile ? profile : m_MessageType.GetProfile().default_message;

            avatar = new Dictionary<int, int>();
            avatar[MAvatar.Type.TOP] = json.getInt("top");
            avatar[MAvatar.Type.BOTTOM] = json.getInt("bottom");
            avatar[MAvatar.Type.HAIR] = json.getInt("hair");
            avatar[MAvatar.Type.FACE] = json.getInt("face");
            avatar[MAvatar.Type.EYE] = json.getInt("eye");

			// Stores one comment for each message type in the master, keyed by its message_type
			// string.
			foreach (var item in m_MessageType.dict) {
				string type = item.Value.message_type;
				comment_[type] = json.getString(type);
			}
		}

		public string name { get{ return name_; } }
		public string profile { get { return profile_; } }

		/// <summary>
		/// Returns the stored text if it is not empty; otherwise the master default; otherwise an
		/// empty string when the type is unknown.
		/// </summary>
		public string Comment(string type) {
			if (comment_.ContainsKey(type) && string.Empty != comment_[type]) {
				return comment_[type];
			}
			var data = MasterData.Get().mMessageType.Get(type);
			if (null == data) {
				return string.Empty;
			}
			return data.default_message;
		}

		public List<string> SeparateComment(string type) {
			return Util.StringSplitLength(Comment(type), 10, 2);
		}

		/// <summary>
		/// Joins the split pieces with ConstData.REPLACE_NEW, which is a newline.
		/// </summary>
		public string ImplodeComment(string type) {
			return Util.ImplodeString(SeparateComment(type), ConstData.REPLACE_NEW);
		}
	}
}
