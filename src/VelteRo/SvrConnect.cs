/*
 * Builds requests for the game server, sends them one at a time, and returns the decoded JSON
 * reply. Each public static factory creates an instance through the private constructor and
 * usually points it at the API endpoint with CommandConnect. It then fills a JSON body that starts
 * from JsonDefaultSet and stores the body as bytes with SetPostData. The caller runs Connect as a
 * coroutine, polls status until it reaches FINISHED, checks result, and on success reads
 * GetResponceJson, which also refreshes the shared session key that the next request will carry. A
 * static flag lets only one instance be inside _Connect at a time, and calling Reset on a waiting
 * or in-flight instance cancels it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using jp_co_norterix_data;

/// <summary>
/// サーバー通信処理
/// </summary>
///
/// 【ポイント】
/// サーバー通信は待ち状態も含めて必ず完了処理が走るようにしています。
/// 強制中断処理でのサーバー通信でも必ず完了処理が走るので、
/// 結果確認の上での処理を記述して下さい。
///
namespace VelteRo
{
	/// <summary>
	/// Instances are single-use request objects. The constructor is private, so every instance
	/// comes from a static factory below. Status moves from NONE to WAIT to CONNECT to FINISHED,
	/// and result stays FAILED unless a reply arrives without a transport error.
	/// </summary>
	public class SvrConnect
	{
		/// <summary>
		/// NONE also acts as the cancel signal. The wait loops in Connect and _Connect end the
		/// transfer when they see it, and on a running instance only Reset can set it.
		/// </summary>
		public enum Status
		{
			NONE,			//未送信
			WAIT,			//通信待ち
			CONNECT,		//通信中
			FINISHED,		//通信完了
		}

		/// <summary>
		/// SUCCESSED only means a reply body arrived with no WWW error. It says nothing about the
		/// server-side codes defined below.
		/// </summary>
		public enum Result
		{
			SUCCESSED,		//通信成功
			FAILED,			//通信失敗
		}

		/// <summary>
		/// General codes that are not tied to one operation, unlike the per-operation groups that
		/// follow.
		/// </summary>
		public static class ResultCode
		{
			public static readonly int OK = 0;				//成功
			public static readonly int MAINTE = 1;			//メンテナンス
			public static readonly int SESSION_OUT = 1001001;	//セッションアウト
		}

		// ログイン関連
		public static class LoginResult
		{
			public static readonly int NO_EXIST = 1100101;	//ユーザーが存在しない
			public static readonly int BAN = 1100102;		//BAN
			public static readonly int PENALY = 1100103;	//ペナルティー
		}

		public static class LoginMoveResult
		{
			public static readonly int MISTAKE = 1100301;	//認証が間違っている
		}

		//プロフィール関連
		public static class PlayerNameResult
		{
			public static readonly int NG_WORD = 1010101;	//NGワード
		}

		//コメント関連
		public static class SetCommentResult
		{
			public static readonly int NG_WORD = 1110301;	//NGワード
		}

		//フレンド関連
		public static class FriendOrderResult
		{
			/// <summary>
			/// The per-operation codes share a layout: FriendOrder uses 10701xx, FriendAgree
			/// 10702xx, FriendReject 10703xx, FriendOrderCancel 10704xx and FriendRemove 10705xx.
			/// The last two digits number the cases from 01.
			/// </summary>
			public static readonly int ALREADY = 1070101;	//すでにフレンド要請済
			public static readonly int BOTH = 1070102;		//お互いが申請
			public static readonly int FRIEND = 1070103;	//フレンド済
			public static readonly int NOT_EXIST = 1070104;	//知らないユーザー
			public static readonly int MY_LIMIT = 1070105;	//自分がフレンド上限
			public static readonly int TARGET_LIMIT = 1070106;	//相手がフレンド上限
			public static readonly int MY_LIMIT2 = 1070107;	//自分がフレンド要請上限
			public static readonly int TARGET_LIMIT2 = 1070108;	//相手がフレンド要請上限
		}

		public static class FriendAgreeResult
		{
			public static readonly int NOT_EXIST = 1070201;	//知らないユーザー
			public static readonly int MY_LIMIT = 1070202;	//自分がフレンド上限
			public static readonly int TARGET_LIMIT = 1070203;	//相手がフレンド上限
		}

		public static class FriendRejectResult
		{
			public static readonly int NOT_EXIST = 1070301;	//知らないユーザー
		}

		public static class FriendOrderCancelResult
		{
			public static readonly int NOT_EXIST = 1070401;	//知らないユーザー
		}

		public static class FriendRemoveResult
		{
			public static readonly int NOT_EXIST = 1070501;	//知らないユーザー
		}

		//ガチャ関連
		public static class GachaResult
		{
			public static readonly int OUT_OF_SALE = 1080002;	//オーバーセール
		}

		//仲間内イベント関連
		public static class NakamaRequestResult
		{
			/// <summary>
			/// The Nakama groups use the same layout one block higher: request is 11601xx, ok
			/// 11602xx, ng 11603xx and cancel 11604xx. The classes here are therefore not declared
			/// in code order.
			/// </summary>
			public static readonly int ALREADY = 1160101;	//すでにお仲間さん申し込み中
			public static readonly int BOTH = 1160102;		//お互いが申し込み中
			public static readonly int MEMBER = 1160103;	//すでにお仲間
			public static readonly int NOT_EXIST = 1160104;	//知らないユーザー
			public static readonly int MY_LIMIT = 1160105;	//自分がフレンド上限
			public static readonly int TARGET_LIMIT = 1160106;	//相手がフレンド上限
			public static readonly int MY_LIMIT2 = 1160107;	//自分がフレンド要請上限
			public static readonly int TARGET_LIMIT2 = 1160108;	//相手がフレンド要請上限
		}

		public static class NakamaCancelResult
		{
			public static readonly int NOT_EXIST = 1160401;	//知らないユーザー
		}

		public static class NakamaOkResult
		{
			public static readonly int NOT_EXIST = 1160201;	//知らないユーザー
			public static readonly int MY_LIMIT = 1160202;	//自分がフレンド上限
			public static readonly int TARGET_LIMIT = 1160203;	//相手がフレンド上限
		}

		public static class NakamaNgResult
		{
			public static readonly int NOT_EXIST = 1160301;	//知らないユーザー
		}

		//メッセージ関連
		public static class MessageSendResult
		{
			public static readonly int NG_WORD = 1150101;	//NGワード
			public static readonly int NG_USER = 1150102;	//送信対象NG
		}

		//チュートリアル関連
		public static class TutorialSetNameResult
		{
			/// <summary>
			/// Both codes sit in the 11002xx block, between the login codes (11001xx) and the
			/// device-move code (11003xx).
			/// </summary>
			public static readonly int CANNOT_CREATE = 1100201;	//名前が登録されてない
			public static readonly int ALREADY_CREATE = 1100202;	//すでに登録されてる
		}

		/// <summary>
		/// Only this class writes it, through a private setter. Callers poll it after starting
		/// Connect and treat FINISHED as the single completion signal, which is reached on success,
		/// after the last retry fails, and on cancellation.
		/// </summary>
		public Status status { get; private set; }		//通信ステータス
		/// <summary>
		/// Reset sets it to FAILED, and it becomes SUCCESSED only on the path that also assigns
		/// response. A FINISHED instance with SUCCESSED therefore always has a reply stored.
		/// </summary>
		public Result result { get; private set; }		//通信結果
		/// <summary>
		/// The setter is public, so the value a factory set can be replaced. Connect reads it only
		/// after its WAIT loop ends, so a change made while waiting still affects the transfer.
		/// </summary>
		public string url { get; set; }					//ターゲットURL
		/// <summary>
		/// Empty unless every attempt fails, in which case it holds the last WWW error text. A
		/// cancelled transfer leaves it empty even though result is FAILED.
		/// </summary>
		public string error { get; private set; }		//エラーコード

		/// <summary>
		/// Static, so one flag is shared by every instance. It is true while any instance is inside
		/// _Connect, and only Connect sets and clears it.
		/// </summary>
		static bool isConnect_ = false;					//同時送信禁止

		/// <summary>
		/// XOR uses these key bytes for request and reply bodies alike. Byte i of a body is
		/// combined with key byte i modulo the key length.
		/// </summary>
		readonly byte[] encode_key = Util.UTF8ToBytes("ENCODE_KEY_PLACEHOLDER");		//通信エンコードキー(XOR)
		/// <summary>
		/// Reset sets it to true, so a reset instance masks again. VersionCheck turns it off, so
		/// that request and its reply go unmasked.
		/// </summary>
		bool xor;										//XOR処理
		/// <summary>
		/// SetPostData fills it. XOR masks this array in place when _Connect starts, so after a
		/// masked transfer it no longer holds the plain JSON bytes.
		/// </summary>
		byte[] postData;								//送信データ
		/// <summary>
		/// Reply bytes. _Connect unmasks them before result becomes SUCCESSED, and GetResponceJson
		/// reads them.
		/// </summary>
		byte[] response;								//受信データ

		//======================================================================

		SvrConnect()
		{
			// The initial state comes from Reset, so a new instance and a reset one start out
			// identical.
			Reset();
		}

		/// <summary>
		/// 通信リセット
		/// </summary>
		public void Reset()
		{
			// Apart from the constructor, this is the only place that sets NONE. The WAIT loop in
			// Connect and the polling loop in _Connect check for it each frame, so calling Reset
			// on a running instance cancels it.
			this.status = Status.NONE;
			this.result = Result.FAILED;
			// Clearing url and postData does not stop a transfer already inside _Connect. That
			// coroutine works on its own parameter copies of the references, so only the NONE
			// status ends it.
			this.url = string.Empty;

			this.xor = true;
			this.postData = null;
			this.response = null;
			this.error = string.Empty;
		}

		/// <summary>
		/// サーバー通信
		/// </summary>
		/// <param name="url">送信先URL</param>
		/// <returns></returns>
		IEnumerator _Connect(string url, byte[] postData, int retey_cnt)
		{
			// CONNECT means this instance now holds the static flag and is about to send.
			status = Status.CONNECT;
			// Masking is skipped both when xor is off and in develop app mode. The reply step
			// below checks the same condition, so requests and replies are treated alike.
			if (xor && ConstData.appMode != ConstData.APP_MODE.DEVELOP)
			{
				// XOR
				XOR(postData);
			}

			// Every attempt re-sends the same postData array, which was masked once above, so each
			// attempt carries identical bytes. If retey_cnt were 0 or less this loop would not run
			// and status would stay CONNECT; Connect passes the value through Util.LargeOf(1,
			// retey_cnt). With 3, up to three requests go out, with two 0.5 s pauses between them.
			for (int loop = 0; loop < retey_cnt; loop++)
			{
				// A new WWW is created for each attempt. When postData holds bytes, they go out as
				// the POST body.
				WWW www = new WWW(url, postData);
				// Polled once per frame. This is the only place a cancel is noticed during an
				// attempt, so a Reset in the same frame the request completes is not seen, and the
				// normal success or failure path runs.
				while (!www.isDone)
				{
					// NONE here means Reset was called. The request is disposed and the instance
					// reports FAILED and FINISHED, so a caller waiting for FINISHED still gets an
					// end.
					if (status == Status.NONE)
					{
						//キャンセリング処理
						www.Dispose();
						result = Result.FAILED;
						status = Status.FINISHED;
						yield break;
					}
					yield return null;
				}

				// The only success test is an empty or null error string. The body is then taken
				// as it is.
				if (string.IsNullOrEmpty(www.error))
				{
					// response is assigned first and then unmasked, so it holds plain bytes before
					// result becomes SUCCESSED.
					this.response = www.bytes;
					if (xor && ConstData.appMode != ConstData.APP_MODE.DEVELOP)
					{
						// XOR
						XOR(this.response);
					}
					www.Dispose();
					result = Result.SUCCESSED;
					status = Status.FINISHED;
					// Leaves the retry loop after the first good reply.
					break;
				}
				else
				{
					// Each failed attempt is logged, not only the last one.
					Util.Tr(www.error);

					// For example, with retey_cnt 3, failures at loop 0 and loop 1 wait 0.5 s and
					// retry, while a failure at loop 2 records the error and finishes.
					if (loop + 1 < retey_cnt)
					{
						// No cancel check runs during this pause. A Reset made here is picked up
						// by the next attempt's polling loop.
						yield return new WaitForSeconds(0.5f);
					}
					else
					{
						//エラー
						error = www.error;
						// After the last failure the for loop ends by itself, so the coroutine
						// finishes here with FAILED.
						result = Result.FAILED;
						status = Status.FINISHED;
					}
				}
			}
		}

		/// <summary>
		/// XOR
		/// </summary>
		/// <param name="data"></param>
		void XOR(byte[] data)
		{
			// Null input is ignored. An empty array also passes through untouched because the loop
			// body never runs.
			if (data == null)
			{
				return;
			}
			// The data is changed in place, and the operation undoes itself: applying it twice
			// with the same key restores the input. For example, with a 4-byte key, index 5 uses
			// key byte 1 and index 8 uses key byte 0.
			for (int index = 0; index < data.Length; ++index)
			{
				data[index] ^= encode_key[index % encode_key.Length];
			}
		}

		/// <summary>
		/// セッション情報リセット
		/// </summary>
		public static void SessionClear()
		{
			//サーバー接続情報
			session_key_ = string.Empty;
		}

		/// <summary>
		/// Static and shared by every request. JsonDefaultSet copies it into the sess field when a
		/// request is built, GetResponceJson overwrites it from a reply that carries a non-empty
		/// sess, and SessionClear empties it.
		/// </summary>
		static string session_key_ = string.Empty;

		/// <summary>
		/// 通信の準備
		/// </summary>
		/// <returns></returns>
		static SvrConnect CommandConnect()
		{

			// The constructor is private, so this method and VersionCheck are the only places
			// instances are created.
			SvrConnect self = new SvrConnect();
			// Every command shares this one endpoint. The operation is chosen by the ope field of
			// the body, not by the URL.
			self.url = string.Format("{0}if/ms_if.php", ConstData.apiServer);
			return self;
		}

		/// <summary>
		/// 送信用Json雛形
		/// </summary>
		/// <param name="operate"></param>
		/// <returns></returns>
		static JSON2Object JsonDefaultSet(string operate)
		{
			// Every command body starts with ope and sess. Fields added by the factory sit beside
			// them at the top level.
			JSON2Object json = new JSON2Object();
			json.putString("ope", operate);
			// The session key is read now, when the request is built. A request built before a
			// login reply is parsed therefore carries the older key.
			json.putString("sess", session_key_);

			return json;
		}

		/// <summary>
		/// POSTデータの設定
		/// </summary>
		/// <param name="json"></param>
		public void SetPostData(JSON2Object json)
		{
			// The JSON text is turned into bytes at this moment, so later changes to the
			// JSON2Object are not sent.
			this.postData = Util.UTF8ToBytes(json.ToString());
		}

		/// <summary>
		/// レスポンスのJsonデータを取得
		/// </summary>
		/// <returns></returns>
		public JSON2Object GetResponceJson()
		{
			// Call this only after a successful transfer, because response is filled only on the
			// SUCCESSED path. The bytes go through UTF-8 decoding and then Util.UnicodeDecode
			// before parsing.
			JSON2Object json = JSON2Parser.parseObject(Util.UnicodeDecode(Util.BytesToUTF8(this.response)));

			// A reply can change the session. Any sess value other than the empty string replaces
			// the stored key, and an empty one keeps the current key.
			string sess = json.getString("sess");
			if (string.Empty != sess)
			{
				session_key_ = sess;
			}

			// ServerFlag.Set runs on every call, so calling this twice for one reply passes the
			// same JSON to it twice.
			ServerFlag.Set(json);

			// The reply is logged in every app mode except RELEASE.
			if (ConstData.appMode != ConstData.APP_MODE.RELEASE)
			{
				Util.Tr(json.ToString());
			}

			return json;
		}

		/// <summary>
		/// バージョンチェック
		/// </summary>
		/// <returns></returns>
		public static SvrConnect VersionCheck()
		{
			// Built directly instead of through CommandConnect. It targets webServer with the app
			// version in the query string and sets no body.
			SvrConnect self = new SvrConnect();
			self.url = string.Format("{0}c/ver_android.php?ver={1}", ConstData.webServer, ConstData.AppVersion);
			// With xor off, the reply is also read unmasked, even outside develop mode.
			self.xor = false;

			Util.Tr(self.url);

			return self;
		}

		/// <summary>
		/// とりあえずログインする
		/// </summary>
		/// <param name="uid"></param>
		/// <returns></returns>
		public static SvrConnect Login(string uid)
		{
			// This method sends the caller's uid, while LoginLogin and LoginRegist send the udid
			// stored in UserData. ua is sent empty.
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Login/Login");
			UserData user_data = UserData.Get();

			json.putString("uid", uid);
			json.putString("ua", string.Empty);
			// The platform enum is sent as its name text.
			json.putString("os", Application.platform.ToString());
			// registration_id is taken from UserData.token as it stands when the request is built.
			json.putString("registration_id", user_data.token);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 登録処理付きログイン
		/// </summary>
		/// <returns></returns>
		public static SvrConnect LoginLogin()
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Login/login");
			UserData user_data = UserData.Get();

			json.putString("udid", user_data.udid);
			json.putString("ua", string.Empty);
			json.putString("os", Application.platform.ToString());
			json.putString("registration_id", user_data.token);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 強制的に登録する
		/// </summary>
		/// <returns></returns>
		public static SvrConnect LoginRegist()
		{
			SvrConnect self = CommandConnect();
			// Adds Unity's device identifier and device model, which LoginLogin does not send.
			JSON2Object json = JsonDefaultSet("Login/regist");
			UserData user_data = UserData.Get();

			json.putString("udid", user_data.udid);
			json.putString("device_id", SystemInfo.deviceUniqueIdentifier);
			json.putString("model", SystemInfo.deviceModel);
			json.putString("registration_id", user_data.token);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 端末を移動する
		/// </summary>
		/// <returns></returns>
		public static SvrConnect LoginMove(string code, string password)
		{
			// code and password go in the body together with the current udid and device data.
			// Outside develop mode they are XOR-masked like every other command body.
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Login/move");
			UserData user_data = UserData.Get();

			json.putString("udid", user_data.udid);
			json.putString("code", code);
			json.putString("password", password);
			json.putString("device_id", SystemInfo.deviceUniqueIdentifier);
			json.putString("model", SystemInfo.deviceModel);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// マイページで開いた
		/// </summary>
		/// <returns></returns>
		public static SvrConnect MypageCheck()
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("MyPage/check");

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// ミッション完了済み一般獲得品対象取得
		/// </summary>
		/// <returns></returns>
		public static SvrConnect MypageGetMission()
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("MyPage/getMission");

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// ユーザー情報再ロード
		/// </summary>
		/// <returns></returns>
		public static SvrConnect LoadUserdata()
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Player/LoadUser");

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// プロフィール-アバター変更
		/// </summary>
		/// <param name="avatar"></param>
		/// <returns></returns>
		public static SvrConnect UpdateAvatar(Dictionary<int, int> avatar)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Player/UpdateAvatar");

			// The dictionary indexer throws KeyNotFoundException if any of the five MAvatar types
			// is missing, so the map needs an entry for each before this is called.
			json.putInt("top", avatar[MAvatar.Type.TOP]);
			json.putInt("bottom", avatar[MAvatar.Type.BOTTOM]);
			json.putInt("hair", avatar[MAvatar.Type.HAIR]);
			json.putInt("face", avatar[MAvatar.Type.FACE]);
			json.putInt("eye", avatar[MAvatar.Type.EYE]);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// アバターのお気に入りを登録or削除
		/// </summary>
		/// <param name="on_list"></param>
		/// <param name="off_list"></param>
		/// <returns></returns>
		public static SvrConnect AvatarFav(List<int> on_list, List<int> off_list)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Player/favAvatar");

			// Entries are placed by explicit index from 0 to Count-1, which keeps list order. An
			// empty list still sends an empty on array. RoomFav and FoodFav build their arrays the
			// same way.
			JSON2Array on_array = new JSON2Array();
			for (int loop = 0; loop < on_list.Count; ++loop)
			{
				on_array.putInt(loop, on_list[loop]);
			}
			json.putJSON2Array("on", on_array);

			JSON2Array off_array = new JSON2Array();
			for (int loop = 0; loop < off_list.Count; ++loop)
			{
				off_array.putInt(loop, off_list[loop]);
			}
			json.putJSON2Array("off", off_array);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// プレイヤー名前変更
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static SvrConnect PlayerName(string name)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Player/setName");

			json.putString("name", name);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 看板娘の名前変更
		/// </summary>
		/// <returns></returns>
		public static SvrConnect HeroineName(string sname)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Player/setSname");

			json.putString("sname", sname);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// プロフィール変更
		/// </summary>
		/// <param name="profile"></param>
		/// <returns></returns>
		public static SvrConnect Profile(string profile)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Player/Profile");

			json.putString("profile", profile);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// コメント登録
		/// </summary>
		/// <param name="commentPairList"></param>
		/// <returns></returns>
		public static SvrConnect SetComment(List<KeyValuePair<string, string>> commentPairList)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Player/setComment");

			// Each pair becomes its own top-level field beside ope and sess, so the list decides
			// which keys the server receives. An empty list sends only ope and sess.
			foreach (KeyValuePair<string, string> pair in commentPairList)
			{
				json.putString(pair.Key, pair.Value);
			}

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// ストーリー既読
		/// </summary>
		/// <param name="story_type"></param>
		/// <param name="story_id"></param>
		/// <returns></returns>
		public static SvrConnect ReadStory(int story_type, int story_id)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Player/ReadStory");

			json.putInt("story_type", story_type);
			json.putInt("story_id", story_id);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 通知設定
		/// </summary>
		/// <param name="_event"></param>
		/// <param name="prepare"></param>
		/// <returns></returns>
		public static SvrConnect SetNotify(bool _event, bool prepare)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Player/setNotify");

			// Booleans are sent as the integers 1 or 0, as in the other commands here that take
			// flags.
			json.putInt("event", _event ? 1 : 0);
			json.putInt("prepare", prepare ? 1 : 0);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 引継ぎコード
		/// </summary>
		/// <returns></returns>
		public static SvrConnect GetTakeoverCode()
		{

			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Player/getTakeoverCode");

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 引継ぎ　パスワード設定
		/// </summary>
		/// <returns></returns>
		public static SvrConnect SetMovePassword(string password)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Player/setMovePassword");

			json.putString("password", password);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// デッキスロットを変える
		/// </summary>
		/// <returns></returns>
		public static SvrConnect UpdateDeckSlot()
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Card/UpdateDeckSlot");
			UserData user_data = UserData.Get();

			// The slot is read from UserData, so selectCardDeckIdx must already hold the new slot.
			json.putInt("deck_slot", user_data.selectCardDeckIdx);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// デッキを更新
		/// </summary>
		/// <param name="jsonArray"></param>
		/// <returns></returns>
		public static SvrConnect UpdateDeck(JSON2Array jsonArray)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Card/UpdateDeck");
			UserData user_data = UserData.Get();

			// deck_slot comes from UserData.selectCardDeckIdx, not from a parameter, so the deck
			// is saved to whichever slot is selected locally.
			json.putInt("deck_slot", user_data.selectCardDeckIdx);
			json.putJSON2Array("deck", jsonArray);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// カード強化
		/// </summary>
		/// <param name="card_id"></param>
		/// <param name="grow_id"></param>
		/// <param name="is_jewel"></param>
		/// <returns></returns>
		public static SvrConnect CardGrow(int card_id, int grow_id, bool is_jewel)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Card/CardGrow");

			json.putInt("card_id", card_id);
			json.putInt("grow_id", grow_id);
			json.putInt("is_jewel", is_jewel ? 1 : 0);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// エントリーフラグ変更
		/// </summary>
		/// <param name="card_id"></param>
		/// <param name="ev"></param>
		/// <returns></returns>
		public static SvrConnect CardEv(int card_id, bool ev)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Card/ev");

			json.putInt("card_id", card_id);
			json.putInt("ev", ev ? 1 : 0);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// カードの要らないカード化
		/// </summary>
		/// <param name="card_id"></param>
		/// <param name="item_id"></param>
		/// <returns></returns>
		public static SvrConnect CardOver(int card_id, int item_id)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Card/over");

			json.putInt("card_id", card_id);
			json.putInt("item_id", item_id);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// カードを売る
		/// </summary>
		/// <param name="card_id"></param>
		/// <param name="over"></param>
		/// <returns></returns>
		public static SvrConnect CardSell(int card_id, int over)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Card/sell");

			json.putInt("card_id", card_id);
			json.putInt("over", over);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// インテリア変更
		/// </summary>
		/// <returns></returns>
		public static SvrConnect UpdateInteriorSet()
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Room/UpdateInteriorSet");

			// AddInteriorSet sends the full current layout from UserData, not just the changes, so
			// local placement must be updated before this request is built.
			AddInteriorSet(json);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// インテリア購入
		/// </summary>
		/// <param name="interior_id"></param>
		/// <returns></returns>
		public static SvrConnect BuyInterior(int interior_id, int count = 1)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Room/BuyInterior");

			// The purchase and the whole current layout are sent together, and count defaults to
			// 1.
			json.putInt("buy_interior_id", interior_id);
			json.putInt("buy_count", count);
			AddInteriorSet(json);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// Flattens six lists into one interior_set array in a fixed order: shop land, floor and
		/// wall, then kitchen land, floor and wall. Each entry becomes an object with item_id, x, z
		/// and r, and max_client is added from UserData.ClientCount. UpdateInteriorSet, BuyInterior
		/// and BuyRoomInterior all use it.
		/// </summary>
		static void AddInteriorSet(JSON2Object json)
		{
			UserData user_data = UserData.Get();
			MInterior m_interior = MasterData.Get().mInterior;

			var interior_set = new JSON2Array();

			foreach (VelteRo.FieldObject obj in user_data.shopSetting.objectLand)
			{
				JSON2Object item = new JSON2Object();
				item.putInt("item_id", obj.interior_id);
				item.putInt("x", obj.pos_x);
				item.putInt("z", obj.pos_z);
				item.putInt("r", obj.rotate);
				interior_set.putJSON2Object(item);
			}
			foreach (VelteRo.FieldObject obj in user_data.shopSetting.objectFloor)
			{
				JSON2Object item = new JSON2Object();
				item.putInt("item_id", obj.interior_id);
				item.putInt("x", obj.pos_x);
				item.putInt("z", obj.pos_z);
				item.putInt("r", obj.rotate);
				interior_set.putJSON2Object(item);
			}
			foreach (VelteRo.FieldObject obj in user_data.shopSetting.objectWall)
			{
				JSON2Object item = new JSON2Object();
				item.putInt("item_id", obj.interior_id);
				item.putInt("x", obj.pos_x);
				item.putInt("z", obj.pos_z);
				item.putInt("r", obj.rotate);
				interior_set.putJSON2Object(item);
			}
			foreach (VelteRo.FieldObject obj in user_data.kitchenSetting.objectLand)
			{
				JSON2Object item = new JSON2Object();
				item.putInt("item_id", obj.interior_id);
				item.putInt("x", obj.pos_x);
				item.putInt("z", obj.pos_z);
				// Kitchen entries add 100 to rotate, so rotate 2 is sent as 102, while shop
				// entries send rotate unchanged. This offset is the only thing in the flat array
				// that tells a kitchen entry from a shop entry.
				item.putInt("r", obj.rotate + 100);
				interior_set.putJSON2Object(item);
			}
			foreach (VelteRo.FieldObject obj in user_data.kitchenSetting.objectFloor)
			{
				JSON2Object item = new JSON2Object();
				item.putInt("item_id", obj.interior_id);
				item.putInt("x", obj.pos_x);
				item.putInt("z", obj.pos_z);
				item.putInt("r", obj.rotate + 100);
				interior_set.putJSON2Object(item);
			}
			foreach (VelteRo.FieldObject obj in user_data.kitchenSetting.objectWall)
			{
				JSON2Object item = new JSON2Object();
				item.putInt("item_id", obj.interior_id);
				item.putInt("x", obj.pos_x);
				item.putInt("z", obj.pos_z);
				item.putInt("r", obj.rotate + 100);
				interior_set.putJSON2Object(item);
			}

			// The array is attached after all six loops, so an empty layout still sends an empty
			// interior_set.
			json.putJSON2Array("interior_set", interior_set);
			json.putInt("max_client", user_data.ClientCount());
		}

		/// <summary>
		/// お店 部屋情報変更
		/// </summary>
		/// <returns></returns>
		public static SvrConnect UpdateRoom()
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Room/UpdateRoom");
			UserData user_data = UserData.Get();

			// Every value is read from UserData when the request is built, so the shop settings,
			// the kitchen settings and shopBgInterior must all be current first.
			json.putInt("stage_id", user_data.shopSetting.stage_id);
			json.putInt("floor_id", user_data.shopSetting.area_floor_id);
			json.putInt("wall_id", user_data.shopSetting.area_wall_id);
			json.putInt("door_id", user_data.shopSetting.door_id);
			json.putInt("kitchen_wall_id", user_data.kitchenSetting.area_wall_id);
			json.putInt("kitchen_floor_id", user_data.kitchenSetting.area_floor_id);
			json.putInt("background_id", user_data.shopBgInterior);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// お店 部屋情報変更と背景購入
		/// </summary>
		/// <param name="interior_id"></param>
		/// <returns></returns>
		public static SvrConnect BuyRoomInterior(int interior_id)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Room/BuyRoomInterior");
			UserData user_data = UserData.Get();

			// Combines UpdateRoom's fields with the id being bought and the full interior layout
			// from AddInteriorSet.
			json.putInt("buy_interior_id", interior_id);
			json.putInt("stage_id", user_data.shopSetting.stage_id);
			json.putInt("floor_id", user_data.shopSetting.area_floor_id);
			json.putInt("wall_id", user_data.shopSetting.area_wall_id);
			json.putInt("door_id", user_data.shopSetting.door_id);
			json.putInt("kitchen_wall_id", user_data.kitchenSetting.area_wall_id);
			json.putInt("kitchen_floor_id", user_data.kitchenSetting.area_floor_id);
			json.putInt("background_id", user_data.shopBgInterior);
			AddInteriorSet(json);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 部屋サイズ変更
		/// </summary>
		/// <returns></returns>
		public static SvrConnect UpdateRoomSize()
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Room/UpdateRoomSize");
			UserData user_data = UserData.Get();

			// Sends the room size and the client count as UserData holds them right now.
			json.putInt("size_x", user_data.shopSetting.size_x);
			json.putInt("size_z", user_data.shopSetting.size_z);
			json.putInt("max_client", user_data.ClientCount());

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// インテリアのお気に入りを登録or削除
		/// </summary>
		/// <param name="on_list"></param>
		/// <param name="off_list"></param>
		/// <returns></returns>
		public static SvrConnect RoomFav(List<int> on_list, List<int> off_list)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Room/fav");

			JSON2Array on_array = new JSON2Array();
			for (int loop = 0; loop < on_list.Count; ++loop)
			{
				on_array.putInt(loop, on_list[loop]);
			}
			json.putJSON2Array("on", on_array);

			JSON2Array off_array = new JSON2Array();
			for (int loop = 0; loop < off_list.Count; ++loop)
			{
				off_array.putInt(loop, off_list[loop]);
			}
			json.putJSON2Array("off", off_array);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 厨房で作る
		/// </summary>
		/// <param name="kitchen_id"></param>
		/// <param name="items"></param>
		/// <returns></returns>
		public static SvrConnect CreateFoodMat(int kitchen_id, List<int> items)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Food/CreateFoodMaterial");

			json.putInt("kitchen_id", kitchen_id);
			JSON2Array json_array = new JSON2Array();
			// Items are appended in list order with the append form of putInt, unlike the indexed
			// form used by the favourite commands.
			foreach (int item_id in items)
			{
				json_array.putInt(item_id);
			}
			json.putJSON2Array("items", json_array);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 食材回収
		/// </summary>
		/// <returns></returns>
		public static SvrConnect GetFoodMat(Dictionary<int, int> dict)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Food/GetFoodMaterial");

			JSON2Array json_array = new JSON2Array();
			// Produces one object with kitchen_id and count per dictionary entry, in the
			// dictionary's enumeration order. An empty dictionary sends an empty get_items array.
			foreach (KeyValuePair<int, int> pair in dict)
			{
				JSON2Object json_obj = new JSON2Object();
				json_obj.putInt("kitchen_id", pair.Key);
				json_obj.putInt("count", pair.Value);
				json_array.putJSON2Object(json_obj);
			}
			json.putJSON2Array("get_items", json_array);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 食材スロット購入
		/// </summary>
		/// <param name="kitchen_id"></param>
		/// <returns></returns>
		public static SvrConnect PurchaseFoodMaterial(int kitchen_id, int slot)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Food/PurchaseFoodMaterial");

			json.putInt("kitchen_id", kitchen_id);
			json.putInt("slot", slot);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 食材作製キャンセル
		/// </summary>
		/// <param name="kitchen_id"></param>
		/// <param name="cancel_slot"></param>
		/// <returns></returns>
		public static SvrConnect CancelFoodMat(int kitchen_id, int cancel_slot)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Food/CancelFoodMaterial");

			json.putInt("kitchen_id", kitchen_id);
			json.putInt("cancel_slot", cancel_slot);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 料理製作可能情報
		/// </summary>
		/// <param name="kitchen_id"></param>
		/// <returns></returns>
		public static SvrConnect AddKitchenStock(int kitchen_id)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Food/AddKitchenStock");

			json.putInt("kitchen_id", kitchen_id);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 料理製作
		/// </summary>
		/// <param name="food_id"></param>
		/// <param name="food_num"></param>
		/// <returns></returns>
		public static SvrConnect CreateFood(int food_id, int food_num)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Food/CreateFood");

			json.putInt("food_id", food_id);
			json.putInt("food_num", food_num);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 料理販売
		/// </summary>
		/// <param name="slot"></param>
		/// <returns></returns>
		public static SvrConnect OrderComplete(int slot)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Food/OrderComplete");

			json.putInt("slot", slot);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 売れ行きキャンセル
		/// </summary>
		/// <param name="slot"></param>
		/// <returns></returns>
		public static SvrConnect OrderCancel(int slot)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Food/OrderCancel");

			json.putInt("slot", slot);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 売れ行きキャンセル
		/// </summary>
		/// <param name="slots"></param>
		/// <returns></returns>
		public static SvrConnect OrderCancel(List<int> slots)
		{
			// Uses the same ope as the single-slot overload, but sends a slots array instead of a
			// slot integer. Slots are placed by index, in list order.
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Food/OrderCancel");

			JSON2Array on_array = new JSON2Array();
			for (int loop = 0; loop < slots.Count; ++loop)
			{
				on_array.putInt(loop, slots[loop]);
			}
			json.putJSON2Array("slots", on_array);

			self.SetPostData(json);

			return self;
		}


		/// <summary>
		/// 注文商品お客さん呼び込み
		/// </summary>
		/// <param name="slot"></param>
		/// <returns></returns>
		public static SvrConnect ReduceOrderWaitTime(int slot)
		{
			SvrConnect self = CommandConnect();
			// The method name differs from the operation it sends, which is Food/Yobikomi.
			JSON2Object json = JsonDefaultSet("Food/Yobikomi");

			json.putInt("slot", slot);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 料理のお気に入りを登録or削除
		/// </summary>
		/// <param name="on_list"></param>
		/// <param name="off_list"></param>
		/// <returns></returns>
		public static SvrConnect FoodFav(List<int> on_list, List<int> off_list)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Food/fav");

			JSON2Array on_array = new JSON2Array();
			for (int loop = 0; loop < on_list.Count; ++loop)
			{
				on_array.putInt(loop, on_list[loop]);
			}
			json.putJSON2Array("on", on_array);

			JSON2Array off_array = new JSON2Array();
			for (int loop = 0; loop < off_list.Count; ++loop)
			{
				off_array.putInt(loop, off_list[loop]);
			}
			json.putJSON2Array("off", off_array);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// プレゼント一覧取得
		/// </summary>
		/// <returns></returns>
		public static SvrConnect GiftList()
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Gift/GiftList");

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// プレゼントを受ける
		/// </summary>
		/// <param name="receive_ids"></param>
		/// <returns></returns>
		public static SvrConnect ReceiveGift(List<int> receive_ids)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Gift/ReceiveGift");

			JSON2Array json_array = new JSON2Array();
			foreach (int id in receive_ids)
			{
				// Ids are appended in list order, and an empty list sends an empty receive_ids
				// array.
				json_array.putInt(id);
			}
			json.putJSON2Array("receive_ids", json_array);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// プレゼント履歴を受ける
		/// </summary>
		/// <returns></returns>
		public static SvrConnect GiftHistory()
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Gift/giftHistory");

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// フレンド情報取得
		/// </summary>
		/// <returns></returns>
		public static SvrConnect GetFriend()
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Friend/GetFriend");

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// フレンド申請
		/// </summary>
		/// <param name="for_user_id"></param>
		/// <returns></returns>
		public static SvrConnect FriendOrder(int for_user_id)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Friend/FriendOrder");

			// Every friend order, agree, reject, order-cancel and remove request puts the other
			// user under friend_id.
			json.putInt("friend_id", for_user_id);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// フレンド承諾
		/// </summary>
		/// <param name="for_user_id"></param>
		/// <returns></returns>
		public static SvrConnect FriendAgree(int for_user_id)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Friend/FriendAgree");

			json.putInt("friend_id", for_user_id);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// フレンド拒否
		/// </summary>
		/// <param name="for_user_id"></param>
		/// <returns></returns>
		public static SvrConnect FriendReject(int for_user_id)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Friend/FriendReject");

			json.putInt("friend_id", for_user_id);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// フレンド申請キャンセル
		/// </summary>
		/// <param name="for_user_id"></param>
		/// <returns></returns>
		public static SvrConnect FriendOrderCancel(int for_user_id)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Friend/FriendOrderCancel");

			json.putInt("friend_id", for_user_id);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// フレンド削除
		/// </summary>
		/// <param name="for_user_id"></param>
		/// <returns></returns>
		public static SvrConnect FriendRemove(int for_user_id)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Friend/FriendRemove");

			json.putInt("friend_id", for_user_id);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 他人数店舗情報取得
		/// </summary>
		/// <param name="user_code"></param>
		/// <returns></returns>
		public static SvrConnect GetOther(string user_code)
		{
			SvrConnect self = CommandConnect();
			// Looks the user up by a string user_code, not by a numeric id.
			JSON2Object json = JsonDefaultSet("Friend/getOther");

			json.putString("user_code", user_code);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 訪問通知
		/// </summary>
		/// <param name="visit_user_id"></param>
		/// <returns></returns>
		public static SvrConnect VisitUser(int visit_user_id)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Friend/VisitUser");

			json.putInt("visit_user_id", visit_user_id);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 相手にサポートするのを知らせる
		/// </summary>
		/// <param name="user_id"></param>
		/// <returns></returns>
		public static SvrConnect FriendHello(int user_id)
		{
			SvrConnect self = CommandConnect();
			// Sends ope Friend/Helo with the target under user_id, unlike the other friend
			// commands, which use friend_id.
			JSON2Object json = JsonDefaultSet("Friend/Helo");

			json.putInt("user_id", user_id);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// ダンス結果報告
		/// </summary>
		/// <param name="jewel"></param>
		/// <param name="chara"></param>
		/// <param name="client_cnt"></param>
		/// <param name="support"></param>
		/// <param name="tapCount"></param>
		/// <returns></returns>
		public static SvrConnect DanceResult(JSON2Object jewel, JSON2Array chara, int client_cnt, JSON2Array support, JSON2Object tapCount)
		{
			// The caller supplies ready-made JSON pieces, and they are attached unchanged, so the
			// caller decides their layout.
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Dance/DanceResult");

			json.putJSON2Object("jewel", jewel);

			json.putJSON2Array("chara", chara);

			json.putInt("client_cnt", client_cnt);

			json.putJSON2Array("support", support);

			json.putJSON2Object("tap", tapCount);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// フィーバー
		/// </summary>
		/// <returns></returns>
		public static SvrConnect DanceFever(bool use_ticket)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Dance/DanceFever");

			// use_ticket is sent as 1 or 0.
			json.putInt("use_ticket", use_ticket ? 1 : 0);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// ダンス開始
		/// </summary>
		/// <param name="dance_id"></param>
		/// <param name="deck_no"></param>
		/// <param name="use_rm"></param>
		/// <returns></returns>
		public static SvrConnect DanceStart(int dance_id, int deck_no, int use_rm = 0)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Dance/start");

			json.putInt("dance_id", dance_id);
			json.putInt("deck_no", deck_no);
			// use_rm defaults to 0 when the caller leaves it out.
			json.putInt("use_rm", use_rm);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// ダンスキャンセル
		/// </summary>
		/// <returns></returns>
		public static SvrConnect DanceCancel()
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Dance/cancel");

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// jewel取得
		/// </summary>
		/// <param name="get_jewel"></param>
		/// <returns></returns>
		public static SvrConnect DanceCollect(Dictionary<string, int> get_jewel)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Dance/collect");

			// 実際に送信するデータ
			Dictionary<string, int> send_jewel = new Dictionary<string, int>();

			// 回収したJewel（1-9番を全て入れる）
			for (int song_lv = 1; song_lv <= 3; ++song_lv)
			{
				for (int jewel_lv = 1; jewel_lv <= 3; ++jewel_lv)
				{
					// ConstData.JewelString builds each key, and whatever text it returns is the
					// key the server receives.
					string jewel_key = ConstData.JewelString(song_lv, jewel_lv);

					// Missing keys are sent as 0, and keys outside the 3 by 3 grid are dropped, so
					// the body has one entry per generated key. For example, if get_jewel holds
					// only JewelString(1,2) set to 5, that key is sent as 5 and the other eight as
					// 0.
					if (get_jewel.ContainsKey(jewel_key))
					{
						send_jewel[jewel_key] = get_jewel[jewel_key];
					}
					else
					{
						send_jewel[jewel_key] = 0;
					}
				}
			}

			// 送信用Jsonデータ作成
			JSON2Object content_json = new JSON2Object();
			// Entries are written in the dictionary's enumeration order.
			foreach (KeyValuePair<string, int> pair in send_jewel)
			{
				content_json.putInt(pair.Key, pair.Value);
			}
			json.putJSON2Object("jewel", content_json);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// ガチャを引く準備
		/// </summary>
		/// <param name="gacha_goods_id"></param>
		/// <returns></returns>
		public static SvrConnect GachaReady(int gacha_goods_id)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Gacha/ready");

			json.putInt("gacha_goods_id", gacha_goods_id);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// ガチャを引く
		/// </summary>
		/// <param name="gacha_goods_id"></param>
		/// <param name="transaction_id"></param>
		/// <returns></returns>
		public static SvrConnect GachaLot(int gacha_goods_id, string transaction_id)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Gacha/lot");

			json.putInt("gacha_goods_id", gacha_goods_id);
			// transaction_id is passed on exactly as the caller gives it.
			json.putString("transaction_id", transaction_id);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 開催中のガチャ情報取得
		/// </summary>
		/// <returns></returns>
		public static SvrConnect GachaList()
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Gacha/gachaList");

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// ガチャの履歴取得
		/// </summary>
		/// <returns></returns>
		public static SvrConnect GachaHistory()
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Gacha/history");

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// イベント景品を交換する
		/// </summary>
		/// <param name="prize_id"></param>
		/// <param name="user_dia"></param>
		/// <returns></returns>
		public static SvrConnect TradeEventPrize(int prize_id, bool user_dia)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Event/TradeEventPrize");

			json.putInt("prize_id", prize_id);
			// The parameter user_dia is sent under the key use_dia, as 1 or 0.
			json.putInt("use_dia", user_dia ? 1 : 0);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// イベント景品を複数交換する
		/// </summary>
		/// <param name="prize_id"></param>
		/// <param name="qty"></param>
		/// <param name="user_dia"></param>
		/// <returns></returns>
		public static SvrConnect TradeEventPrize(int prize_id, int qty, bool user_dia)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Event/TradeEventPrize");

			json.putInt("prize_id", prize_id);
			// This overload adds qty. The single-trade overload leaves qty out entirely instead of
			// sending 1.
			json.putInt("qty", qty);
			json.putInt("use_dia", user_dia ? 1 : 0);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 仲間内イベント一覧取得
		/// </summary>
		/// <param name="event_id"></param>
		/// <returns></returns>
		public static SvrConnect NakamaGetMember(int event_id)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Nakama/getMember");

			json.putInt("event_id", event_id);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 仲間内イベント申請
		/// </summary>
		/// <param name="event_id"></param>
		/// <param name="to_user_id"></param>
		/// <returns></returns>
		public static SvrConnect NakamaRequest(int event_id, int to_user_id)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Nakama/request");

			// Request and cancel name the other user as to_user_id, while ok and ng name the user
			// who made the request as from_user_id.
			json.putInt("event_id", event_id);
			json.putInt("to_user_id", to_user_id);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 仲間内イベント申請キャンセル
		/// </summary>
		/// <param name="event_id"></param>
		/// <param name="to_user_id"></param>
		/// <returns></returns>
		public static SvrConnect NakamaCancel(int event_id, int to_user_id)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Nakama/cancel");

			json.putInt("event_id", event_id);
			json.putInt("to_user_id", to_user_id);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 仲間内イベント申請承諾
		/// </summary>
		/// <param name="event_id"></param>
		/// <param name="from_user_id"></param>
		/// <returns></returns>
		public static SvrConnect NakamaOk(int event_id, int from_user_id)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Nakama/ok");

			json.putInt("event_id", event_id);
			json.putInt("from_user_id", from_user_id);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 仲間内イベント申請拒否
		/// </summary>
		/// <param name="event_id"></param>
		/// <param name="from_user_id"></param>
		/// <returns></returns>
		public static SvrConnect NakamaNg(int event_id, int from_user_id)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Nakama/ng");

			json.putInt("event_id", event_id);
			json.putInt("from_user_id", from_user_id);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// メッセージ送信
		/// </summary>
		/// <param name="to_user_id"></param>
		/// <param name="message"></param>
		/// <returns></returns>
		public static SvrConnect MessageSend(int to_user_id, string message, int x, int z, int r)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Message/send");

			json.putInt("to_user_id", to_user_id);
			json.putString("message", message);
			json.putInt("x", x);
			json.putInt("z", z);
			json.putInt("r", r);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// メッセージ送信一覧
		/// </summary>
		/// <returns></returns>
		public static SvrConnect MessageGetSendList()
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Message/getSendList");

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// ユーザーが送った、受けたメッセージ一覧
		/// </summary>
		/// <param name="user_id"></param>
		/// <returns></returns>
		public static SvrConnect MessageGetList(int user_id)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Message/getList");

			json.putInt("user_id", user_id);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// メッセージ削除
		/// </summary>
		/// <param name="message_id"></param>
		/// <returns></returns>
		public static SvrConnect MessageDel(int message_id)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Message/del");

			// The message id is sent under the key id.
			json.putInt("id", message_id);

			self.SetPostData(json);

			return self;
		}

		// ショップ
		//----------------------------------------------------------

		/// <summary>
		/// DiaShop一覧表示
		/// 自分が承認した未消化のRMを加味
		/// </summary>
		/// <returns></returns>
		public static SvrConnect ShopPaymentList()
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Shop/paymentList");

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// DiaShop 購入仮登録＆支払い情報取得
		/// </summary>
		/// <param name="payment_item_id"></param>
		/// <returns></returns>
		public static SvrConnect ShopPaymentReserve(string payment_item_id)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Shop/paymentReserve");

			// The payment item id is a string here, unlike the integer ids used by the other
			// commands.
			json.putString("payment_item_id", payment_item_id);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 毎日商品他購入
		/// </summary>
		/// <param name="trade_id"></param>
		/// <param name="amt"></param>
		/// <returns></returns>
		public static SvrConnect ShopBuy(int trade_id, int amt)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Shop/buy");

			json.putInt("trade_id", trade_id);
			json.putInt("amt", amt);

			self.SetPostData(json);

			return self;
		}

		// チュートリアル
		//----------------------------------------------------------

		/// <summary>
		/// チュートリアル用名前入力
		/// </summary>
		/// <param name="name"></param>
		/// <param name="heroine_name"></param>
		/// <param name="birthday"></param>
		/// <param name="step"></param>
		/// <returns></returns>
		public static SvrConnect TutorialSetName(string name, string heroine_name, int birthday, int step)
		{
			// Every tutorial command except TutorialEnd sends a step number supplied by the
			// caller.
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Tutorial/setName");

			json.putString("name", name);
			json.putString("sname", heroine_name);
			json.putInt("birthday", birthday);
			json.putInt("step", step);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// チュートリアル用のガチャ結果取得
		/// </summary>
		/// <param name="card_id"></param>
		/// <param name="step"></param>
		/// <returns></returns>
		public static SvrConnect TutorialGacha(int card_id, int step)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Tutorial/gacha");

			json.putInt("card_id", card_id);
			json.putInt("step", step);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// デッキを更新
		/// </summary>
		/// <param name="jsonArray"></param>
		/// <param name="step"></param>
		/// <returns></returns>
		public static SvrConnect TutorialUpdateDeck(JSON2Array jsonArray, int step)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Tutorial/UpdateDeck");
			UserData user_data = UserData.Get();

			json.putInt("deck_slot", user_data.selectCardDeckIdx);
			json.putJSON2Array("deck", jsonArray);
			json.putInt("step", step);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 踊る
		/// </summary>
		/// <param name="dance_id"></param>
		/// <param name="step"></param>
		/// <returns></returns>
		public static SvrConnect TutorialDance(int dance_id, int step)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Tutorial/dance");

			json.putInt("dance_id", dance_id);
			// deck_no and use_rm are fixed at 0. These are the same fields DanceStart fills from
			// its parameters.
			json.putInt("deck_no", 0);
			json.putInt("use_rm", 0);
			json.putInt("step", step);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// ステップを1進める
		/// </summary>
		/// <param name="step"></param>
		/// <returns></returns>
		public static SvrConnect TutorialStep(int step)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Tutorial/step");

			// The step value is sent exactly as given; this method adds nothing to it.
			json.putInt("step", step);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// チュートリアル終了
		/// </summary>
		/// <returns></returns>
		public static SvrConnect TutorialEnd()
		{
			SvrConnect self = CommandConnect();
			// The only tutorial command without a step field.
			JSON2Object json = JsonDefaultSet("Tutorial/end");

			self.SetPostData(json);

			return self;
		}

		// デバッグ
		//----------------------------------------------------------

		/// <summary>
		/// お金をセットする
		/// </summary>
		/// <param name="money"></param>
		/// <returns></returns>
		public static SvrConnect DebugSetMoney(int money)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Debug/SetMoney");
			UserData user_data = UserData.Get();

			// The user id is taken from UserData. DebugSetDia, by contrast, sends no user id.
			json.putInt("user_id", user_data.user_id);
			json.putInt("money", money);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// ダイヤをセットする
		/// </summary>
		/// <returns></returns>
		public static SvrConnect DebugSetDia(int dia)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Debug/SetRealMoney");

			json.putInt("dia", dia);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// プレイヤー用経験値をセットする
		/// </summary>
		/// <returns></returns>
		public static SvrConnect DebugSetPlayerExp(int player_lv, int player_exp)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Debug/SetPlayerExp");

			json.putInt("lv", player_lv);
			json.putInt("exp", player_exp);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// キャラ用経験値をセットする
		/// </summary>
		/// <param name="target"></param>
		/// <returns></returns>
		public static SvrConnect DebugSetCharaExp(Dictionary<int, CaptureTarget> target)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Debug/SetCharaExp");

			// 複数対応
			JSON2Array jsonArray = new JSON2Array();
			// Produces one object with chara_id, lv and exp per entry, with the dictionary key
			// used as chara_id.
			foreach (KeyValuePair<int, CaptureTarget> pair in target)
			{
				JSON2Object item = new JSON2Object();
				item.putInt("chara_id", pair.Key);
				item.putInt("lv", pair.Value.lv);
				item.putInt("exp", pair.Value.exp);
				jsonArray.putJSON2Object(item);
			}
			json.putJSON2Array("chara", jsonArray);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// アイテムを追加する
		/// </summary>
		/// <param name="item_type"></param>
		/// <param name="item_id"></param>
		/// <param name="item_num"></param>
		/// <returns></returns>
		public static SvrConnect DebugGetItem(int item_type, int item_id, int item_num)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Debug/GetItem");

			json.putInt("item_type", item_type);
			json.putInt("item_id", item_id);
			json.putInt("item_num", item_num);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// アイテムを増す
		/// </summary>
		/// <param name="item_type"></param>
		/// <param name="add_num"></param>
		/// <returns></returns>
		public static SvrConnect DebugGetItemSum(int item_type, int add_num)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Debug/GetItemSum");

			json.putInt("item_type", item_type);
			json.putInt("add_num", add_num);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// 料理の生産数を調整する
		/// </summary>
		/// <param name="item_id"></param>
		/// <param name="create_count"></param>
		/// <returns></returns>
		public static SvrConnect DebugFoodCreateCount(int item_id, int create_count)
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Debug/FoodCreateCount");

			json.putInt("item_id", item_id);
			json.putInt("create_count", create_count);

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// jewelを増やす
		/// </summary>
		/// <returns></returns>
		public static SvrConnect DebugJewelCount()
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Debug/JewelCount");
			UserData user_data = UserData.Get();

			// Nine fields in a 3 by 3 grid. The first JewelNum argument goes from 1 to 3 across
			// the field prefixes and the second from 1 to 3 across the suffixes, and each field
			// sends the count currently held in UserData.
			json.putInt("da_s", user_data.haveJewel.JewelNum(1, 1));
			json.putInt("da_m", user_data.haveJewel.JewelNum(1, 2));
			json.putInt("da_l", user_data.haveJewel.JewelNum(1, 3));

			json.putInt("vo_s", user_data.haveJewel.JewelNum(2, 1));
			json.putInt("vo_m", user_data.haveJewel.JewelNum(2, 2));
			json.putInt("vo_l", user_data.haveJewel.JewelNum(2, 3));

			json.putInt("rh_s", user_data.haveJewel.JewelNum(3, 1));
			json.putInt("rh_m", user_data.haveJewel.JewelNum(3, 2));
			json.putInt("rh_l", user_data.haveJewel.JewelNum(3, 3));

			self.SetPostData(json);

			return self;
		}

		/// <summary>
		/// ダンスのクールダウン（キャラ経験値用、店売上用）を短縮させる
		/// </summary>
		/// <returns></returns>
		public static SvrConnect DebugDanceCoolDown()
		{
			SvrConnect self = CommandConnect();
			JSON2Object json = JsonDefaultSet("Debug/danceCoolDown");

			self.SetPostData(json);

			return self;
		}

		// ======================================================================


		/// <summary>
		/// サーバー通信
		/// </summary>
		/// <param name="retey_cnt">リトライ回数</param>
		/// <returns></returns>
		public IEnumerator Connect(int retey_cnt = 3)
		{
			// WAIT marks a request queued behind the static flag. A Reset here ends it as FAILED
			// without anything being sent.
			status = Status.WAIT;

			// Polled once per frame. Unity coroutines run on the main thread and there is no yield
			// between this loop ending and the flag being set, so no other coroutine can run in
			// between.
			while (isConnect_)
			{
				if (status == Status.NONE)
				{
					// This instance never held isConnect_, so it leaves the flag alone.
					result = Result.FAILED;
					status = Status.FINISHED;
					yield break;
				}
				yield return null;
			}

			isConnect_ = true;
			// Yielding the nested IEnumerator makes this coroutine resume only after _Connect
			// ends, so the flag is cleared after FINISHED has been set. isConnect_ is cleared only
			// when this coroutine runs on to the next line.
			yield return _Connect(this.url, this.postData, Util.LargeOf(1, retey_cnt));
			isConnect_ = false;
		}
	}
}
