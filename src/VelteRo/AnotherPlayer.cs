/*
 * Holds another user's public profile: the constructor sets the id and an empty avatar map, and
 * SetStatus, SetAvatar and SetPoint fill in the rest. Every property has a private setter, so
 * these methods are the only way to change the object.
 */
using System.Collections.Generic;

namespace VelteRo {
public class AnotherPlayer {
	public AnotherPlayer(int _user_id)
	{
		this.user_id	= _user_id;
		avatar			= new Dictionary<int, int>();
	}
	public int user_id { get; private set; }
	public string name { get; private set; }
	public int lv { get; private set; }
	public string profile { get; private set; }
	public Dictionary<int, int> avatar { get; private set; }
	public int point { get; private set; }				//イベントポイント獲得数
	public Date login { get; private set; }

	/// <summary>
	/// ステータスの設定
	/// </summary>
	public void SetStatus(string _name, int _lv, string _profile, string _login){
		MMessageType mMessageType		= MasterData.Get().mMessageType;
		// An empty name falls back to the master message default; only string.Empty is tested, so
		// a null name is kept as null, and the profile below works the same way.
		this.name						= (string.Empty != _name) ? _name : mMessageType.GetUserName().default_message;
		this.lv							= _lv;
		this.profile					= (string.Empty != _profile) ? _profile : mMessageType.GetProfile().default_message;
		this.login						= new Date(_login);
	}

	/// <summary>
	/// アバターの設定
	/// </summary>
	public void SetAvatar(int top, int bottom, int hair, int face, int eye){
		// Each call overwrites the five slots keyed by MAvatar.Type, so a repeated call replaces
		// the earlier values.
		avatar[MAvatar.Type.TOP]			= top;
		avatar[MAvatar.Type.BOTTOM]		= bottom;
		avatar[MAvatar.Type.HAIR]			= hair;
		avatar[MAvatar.Type.FACE]			= face;
		avatar[MAvatar.Type.EYE]			= eye;
	}

	/// <summary>
	/// イベントポイント
	/// </summary>
	public void SetPoint(int _point)
	{
		this.point = _point;
	}
}
}
