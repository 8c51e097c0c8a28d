/*
 * Loads the message type CSV into a dictionary keyed by the message_type string. Get reports a
 * missing key through Util.Err and returns null. The named getters are fixed-key shortcuts to Get,
 * and GetList returns only the rows whose sort value is positive, in ascending sort order.
 */
using System.Collections.Generic;
using System.Linq;

namespace VelteRo {
	// ==========================================================
	// MMessageType
	// ==========================================================
	public class MMessageType {
		public Dictionary<string, One> dict { get; private set; }

		MMessageType() {
			dict = new Dictionary<string, One>();
		}

		//! create
		public static MMessageType Create() {
			// csv
			CsvLeader csv = CsvLeader.Create(
				Util.LoadCacheFile(FileName.messageTypeCsv));
			MMessageType parent = new MMessageType();

			// create child
			for (int i = 0; i < csv.Count(); i++) {
				One child = new One(csv, i);
				// Keys use the default ordinal, case-sensitive string comparison, and a duplicate
				// message_type overwrites the earlier row.
				parent.dict[child.message_type] = child;
			}

			return parent;
		}

		//! get
		public One Get(string message_type) {
			// A null message_type makes ContainsKey throw an ArgumentNullException instead of
			// reaching the error branch.
			if (dict.ContainsKey(message_type)) {
				return dict[message_type];
			} else {
				Util.Err(string.Format("■message_type = {0} does not exist in {1}",
									   message_type, FileName.messageTypeCsv));
				return null;
			}
		}

		//! ユーザー名
		public One GetUserName() {
			// These shortcuts depend on the CSV containing these exact keys; if a key is absent,
			// Get logs the error and they return null.
			return Get("user_name");
		}

		//! ヒロイン
		public One GetHeroineName() {
			return Get("heroine_name");
		}

		//! プロフィール
		public One GetProfile() {
			return Get("profile");
		}

		//! デッキ名
		public One GetDeckName() {
			return Get("deck_name");
		}

		//! 引き継ぎ用パスワード発行
		public One GetIssuePassword() {
			return Get("issue_pw");
		}

		//! プロフィールで表示する分を取得
		public List<One> GetList() {
			List<One> list = new List<One>();

			// Rows with sort 0 or less are left out. For sorts 2, 0, 1 the result is the row with
			// 1, then the row with 2.
			var one = from s in dict
				where (0 < s.Value.sort)
				orderby s.Value.sort
				select s;

			foreach (var i in one) {
				list.Add(i.Value);
			}
			return list;
		}

		// ==========================================================
		// One
		// ==========================================================
		public class One {
			//! constructor
			public One (CsvLeader csv, int line) {
				sort            = csv.GetInt(line, "sort");
				message_type    = csv.GetString(line, "message_type");
				situation       = csv.GetString(line, "situation");
				max_length      = csv.GetInt(line, "max_length");
				default_message = csv.GetString(line, "default_message");
			}

			//! member
			public string message_type { get; private set; }
			public int    sort { get; private set; }
			public string situation { get; private set; }
			public int    max_length { get; private set; }
			public string default_message { get; private set; }
		} // One
	} // MMessageType
} // VelteRo
