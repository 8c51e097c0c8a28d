using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using GameServer;
using jp_co_norterix_data;
using UnityEngine;
using VelteRo;
using Xunit;

namespace VelteRo.Tests
{
	/// <summary>The game's start, played from Root as the player plays it, against the server stand-in on a free loopback port.</summary>
	public class StartTests : IDisposable
	{
		const string TitleUI = "Title/UICanvas/RectMask/UIO_Title/";
		const string Tutorial = "Title/UICanvas/RectMask/UIO_Tutorial_Dialog/";
		const string TitleDialog = "Title/UICanvas/RectMask/UIO_Dialog/";
		const string Ok = "click SimpleDialog(Clone)/UICanvas/RectMask/UIO_Dialog/btn_ok";
		const string Story = "click Story(Clone)/UICanvas/RectMask/UIO_Window";
		static readonly string[] Settings = { "VELTERO_SERVER_MAINTENANCE", "VELTERO_SERVER_NEWER_VERSION", "VELTERO_SERVER_SESSION_OUT", "VELTERO_SERVER_DAY_CHANGE" };
		readonly string dir = Directory.CreateTempSubdirectory ("velte-start").FullName;
		readonly Server server;

		public StartTests ()
		{
			string data = AppContext.BaseDirectory;
			while (!File.Exists (Path.Combine (data, "VelteRo.sln"))) data = Path.GetDirectoryName (data);
			server = new Server (0, Path.Combine (data, "data"), Path.Combine (dir, "server-state.json")) { Log = new StringWriter () }.Start ();
		}
		public void Dispose ()
		{
			server.Stop ();
			foreach (string s in Settings) Environment.SetEnvironmentVariable (s, null);
			Directory.Delete (dir, true);
		}

		/// <summary>Runs the player at a scene on the run folder, as a user starts it, with the script's lines; gives what it printed.</summary>
		string Play (string scene, params string[] script) { return Play (true, scene, script); }
		string Play (bool clean, string scene, params string[] script)
		{
			File.WriteAllLines (Path.Combine (dir, "script"), script);
			ProcessStartInfo start = new ProcessStartInfo ("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
			foreach (string a in new[] { Path.Combine (AppContext.BaseDirectory, "Player.dll"), scene, Path.Combine (dir, "script") }) start.ArgumentList.Add (a);
			start.Environment ["VELTERO_RUN_DIR"] = dir;
			start.Environment ["VELTERO_SERVER"] = server.Url;
			using (Process p = Process.Start (start)) {
				string output = p.StandardOutput.ReadToEnd ();
				p.WaitForExit ();
				Assert.True (p.ExitCode == 0, output);
				if (clean) Assert.DoesNotContain ("Exception", output);
				return output;
			}
		}
		/// <summary>The script's lines after the title screen has come up: the start, then the given lines.</summary>
		static string[] Title (params string[] then) { return new[] { "frames 200" }.Concat (then).ToArray (); }
		const string Start = "click " + TitleUI + "box00000";
		static readonly string[] ToMain = { Start, "frames 1500", "dump Main/Camera" };
		/// <summary>The login bonus a day's first start shows over the main screen, closed.</summary>
		const string Bonus = "click LoginBonus(Clone)/UICanvas/RectMask/TouchLayer";

		/// <summary>One API call as the client makes it (XOR-ed JSON), for setting up the server's users.</summary>
		internal static JSON2Object Api (Server server, string json)
		{
			byte[] key = Encoding.UTF8.GetBytes ("ENCODE_KEY_PLACEHOLDER");
			byte[] body = Encoding.UTF8.GetBytes (json);
			for (int i = 0; i < body.Length; i++) body [i] ^= key [i % key.Length];
			byte[] reply = new HttpClient ().PostAsync (server.Url + "100/if/ms_if.php", new ByteArrayContent (body)).Result.Content.ReadAsByteArrayAsync ().Result;
			for (int i = 0; i < reply.Length; i++) reply [i] ^= key [i % key.Length];
			return JSON2Parser.parseObject (Encoding.UTF8.GetString (reply));
		}
		/// <summary>A user made on the server as the client makes one, named and through the tutorial; gives the registration's reply (sess, user_code).</summary>
		internal static JSON2Object Register (Server server, string udid, string name)
		{
			JSON2Object user = Api (server, "{\"ope\":\"Login/regist\",\"sess\":\"\",\"udid\":\"" + udid + "\"}");
			Api (server, "{\"ope\":\"Tutorial/setName\",\"sess\":\"" + user.getString ("sess") + "\",\"name\":\"" + name + "\",\"sname\":\"ゆり\",\"birthday\":412,\"step\":100}");
			Api (server, "{\"ope\":\"Tutorial/end\",\"sess\":\"" + user.getString ("sess") + "\"}");
			return user;
		}
		JSON2Object Api (string json) { return Api (server, json); }
		JSON2Object Register (string udid, string name) { return Register (server, udid, name); }
		void ThisDevice (string udid) { File.WriteAllText (Path.Combine (dir, "android_id"), udid); }

		/// <summary>Story pages shown one after another, each read to its end with a tap.</summary>
		static string[] Read (params string[] pages) { return pages.SelectMany (p => new[] { "until " + p + " 1500", Story }).ToArray (); }
		/// <summary>A click after the screen has had the frames to come up.</summary>
		static string[] Click (string path, int frames = 60) { return new[] { "frames " + frames, "click " + path }; }
		const string UI = "Main/UICanvas/RectMask/UIO_UI/", Cook = "CookMenu(Clone)/UICanvas/RectMask/UIO_makefood/", Kitchen = "KitchenMenu(Clone)/UICanvas/RectMask/";
		const string Orders = "OrderMenu(Clone)/OrderListCanvas/RectMask/TopMenu/Scroll/Content/1/", Offer = "OrderMenu(Clone)/UICanvas/RectMask/OfferMenu/Scroll/Content/1/bt_choicefood";
		const string Deck = "CardDeckMenu(Clone)/UICanvas/RectMask/", Dance = "DanceMenu(Clone)/UICanvas/RectMask/";
		const string TapKitchen = "tap Main/Main3D/Area[1]/Interior/キッチン/Collider", TapStage = "tap Main/Main3D/Area[0]/Interior/ステージ/Collider";
		/// <summary>The dish made is shown (GetItemEffect) until a tap.</summary>
		static readonly string[] Made = new[] { "until サンドイッチを1個作りました 600" }.Concat (Click ("GetItemEffect(Clone)/UICanvas/RectMask/UIO_Effect/box00001")).ToArray ();
		/// <summary>A material made in the kitchen (its menu opened from the cook menu's recipe) and taken on the 3D kitchen once made.</summary>
		static string[] Material (int n) { return Click (UI + "bt_cooking").Concat (Click (Cook + "bt_recipe_" + n)).Concat (Click (Kitchen + "UIO_top/bt_thumb_food" + n, 120)).Concat (new[] { "frames 600", TapKitchen }).ToArray (); }

		[Fact]
		public void NewPlayerGoesThroughTheWholeTutorialAndAnInterruptedOneResumesAtItsStep ()
		{
			string[] names = { Start, "frames 60", "click " + Tutorial + "btn_ctl_yes", "frames 30", "click " + Tutorial + "btn_ctl_ok",
				"until 空欄となっている箇所があります。 60", Ok, "frames 30",
				"click " + Tutorial + "btn_ctl_edit_01", "type " + Tutorial + "win00001 みさき", "click " + Tutorial + "btn_ctl_edit_02", "type " + Tutorial + "win00002 ゆり",
				"click " + Tutorial + "btn_ctl_edit_03", "type " + Tutorial + "win00003 4", "click " + Tutorial + "btn_ctl_edit_04", "type " + Tutorial + "win00004 12", "click " + Tutorial + "btn_ctl_ok" };
			// The first order: the dish, its two materials (the first made from the order, the second from the cook
			// menu and finished at once with the shortening button), the dish cooked and served; then Hiyori's order.
			string[] orders = Read ("今日からゆりがこの店をまかされる。", "がんばろう", "はじめてのお客さん", "まずは注文").Concat (Click (UI + "bt_order"))
				.Concat (Read ("注文はサンドイッチ")).Concat (Click (Orders + "img00002")).Concat (Read ("調理器具から")).Concat (Click (Cook + "bt_recipe_1"))
				.Concat (Read ("厨房で材料を作ろう")).Concat (Click (Kitchen + "UIO_top/bt_thumb_food1")).Concat (Read ("材料ができあがった")).Concat (new[] { "frames 60", TapKitchen })
				.Concat (Read ("もうひとつ材料がいるね")).Concat (Click (UI + "bt_cooking")).Concat (Click (Cook + "bt_recipe_2")).Concat (Click (Kitchen + "UIO_top/bt_thumb_food2", 120))
				.Concat (Read ("材料がそろった")).Concat (Click (Kitchen + "UIO_top/bt_makefood1")).Concat (Click (Kitchen + "UIO_dialog/btn_shortening"))
				.Concat (Read ("料理を作ろう")).Concat (Click (UI + "bt_cooking")).Concat (Click (Cook + "btn_ryouri_03")).Concat (Read ("料理ができた")).Concat (Made).Concat (Read ("できた料理をお客さんに"))
				.Concat (Click (UI + "bt_order")).Concat (Read ("注文ボタンを押してね")).Concat (Click (Orders + "btn_offer")).Concat (Read ("売るボタンで")).Concat (Click (Offer))
				.Concat (Read ("よろこんでくれた", "少しずつお客さん", "もっとがんばろう", "ひよりがお店に来てくれた", "ひよりの注文を")).Concat (Click (UI + "bt_order"))
				.Concat (Read ("注文ボタンを押してね")).Concat (Click (Orders + "img00002")).Concat (Click (Cook + "bt_recipe_1")).Concat (Click (Kitchen + "UIO_top/bt_thumb_food1", 120))
				.Concat (new[] { "frames 600", TapKitchen }).Concat (Material (2)).Concat (Click (UI + "bt_cooking")).Concat (Click (Cook + "btn_ryouri_03")).Concat (Made)
				.Concat (Click (UI + "bt_order", 300)).Concat (Click (Orders + "btn_offer")).Concat (Click (Offer)).Concat (Click ("LevelupEffect(Clone)/UICanvas/RectMask/UIO_dia/box00001", 360))
				.Concat (Click ("LevelupEffect(Clone)/UICanvas/RectMask/UIO_dia/btn_imasugu")).Concat (Read ("何か考えこんでいる。", "笑顔にしたいです！")).Concat (Click ("Story(Clone)/UICanvas/RectMask/story_end", 120)).Concat (Read ("ひよりがよろこんでくれた", "ありがとう"))
				.Concat (new[] { "until 広場に行ってみよう 1500" }).ToArray ();
			Play ("Root", Title (names.Concat (orders).ToArray ()));
			string state = File.ReadAllText (Path.Combine (dir, "server-state.json"));
			Assert.Matches ("\"name\": *\"みさき\"", state);
			Assert.Matches ("\"_tutorial\": *900", state);

			// The run ended at the gacha stage: the next start goes on from there, downloading nothing again, through the
			// tutorial gacha, the stage, the deck (the drawn card as its centre) and the first dance, to the end.
			int before = server.Log.ToString ().Length;
			Play ("Root", Title (new[] { Start }.Concat (Read ("広場に行ってみよう")).Concat (Click (UI + "btn_gacha")).Concat (Read ("ガチャで仲間をさがそう"))
				.Concat (Click ("Gacha(Clone)/UICanvas/RectMask/UIO_Top/Mask/btn_gacha_01", 30)).Concat (Click ("Gacha(Clone)/UICanvas/RectMask/Gacha/TouchScreen", 450))
				.Concat (Click ("Gacha(Clone)/DialogCanvas/RectMask/UIO_Result/btn_ctl_ok")).Concat (Read ("新しい仲間がふえた", "ステージを見てみよう")).Concat (new[] { "frames 60", TapStage })
				.Concat (Read ("編成画面に進もう")).Concat (Click (Dance + "UIO_SelectDeck/btn_form", 30)).Concat (Read ("もくじを開こう")).Concat (Click (Deck + "Main/Mask/pattern_card2", 30))
				.Concat (Read ("ボスを見てみよう")).Concat (Click (Deck + "Card/Scroll/Content/2/pattern_card", 30)).Concat (Read ("編成ボタンを押そう")).Concat (Click (Deck + "Main/btn_decision", 30))
				.Concat (Read ("踊りを選んでステージを始めよう")).Concat (Click (Dance + "UIO_SelectDeck/btn_start", 30)).Concat (Read ("ステージ大成功")).Concat (new[] { "frames 300" }).ToArray ()));
			string log = server.Log.ToString ().Substring (before);
			Assert.DoesNotContain ("game_resources", log);
			Assert.DoesNotContain ("Tutorial/setName", log);
			foreach (string ope in new[] { "Tutorial/gacha", "Tutorial/UpdateDeck", "Tutorial/dance", "Tutorial/end" }) Assert.Contains ("API " + ope + " -> result 0", log);
			state = File.ReadAllText (Path.Combine (dir, "server-state.json"));
			Assert.Matches ("\"_tutorial\": *10000", state);
			Assert.Matches ("\"card_id\": *4,", state);
			Assert.Matches ("\"center\": *4,", state);

			// Through the tutorial, the next start goes straight to the plain main screen.
			string output = Play ("Root", Title (ToMain.Concat (new[] { "dump" }).ToArray ()));
			Assert.Contains ("UIO_UI/restaurant_top.uio", output);
			Assert.DoesNotContain ("Tutorial(Clone)", output);
		}

		[Fact]
		public void TapsOnTheFieldOpenTheStageAndKitchenMenusAndADragPansTheCameraWithinItsBounds ()
		{
			ThisDevice ("device-f");
			Register ("device-f", "かえで");
			string output = Play ("Root", Title (ToMain.Concat (new[] { Bonus, "frames 30", TapStage, "frames 60", "dump " + Dance + "UIO_Dialog" }).Concat (Click (Dance + "UIO_Dialog/bt_close"))
				.Concat (new[] { "drag 375 600 375 700", "dump Main/Camera", "drag 375 200 375 1200", "dump Main/Camera", "drag 375 200 375 1200", "dump Main/Camera" })
				.Concat (Click (UI + "bt_chouri")).Concat (new[] { "frames 200", TapKitchen, "frames 60", "dump " + Kitchen + "UIO_top" }).ToArray ()));
			// A player with no dance run yet has the gauge to fill: the stage shows the gauge dialog.
			Assert.Contains (Dance + "UIO_Dialog/dance_gauge_dialog.uio", output);
			string[] camera = System.Text.RegularExpressions.Regex.Matches (output, "Main Camera \\[.*\\] position=(.*)").Select (m => m.Groups [1].Value.Trim ()).ToArray ();
			Assert.Equal (4, camera.Length);
			Assert.NotEqual (camera [0], camera [1]);
			Assert.NotEqual (camera [1], camera [2]);
			Assert.Equal (camera [2], camera [3]);
			Assert.Contains ("\n" + Kitchen + "UIO_top [", output);
		}

		[Fact]
		public void ReturningPlayerLogsInByUdidAndReachesMainWithoutNameEntry ()
		{
			ThisDevice ("device-a");
			Register ("device-a", "はるか");
			int before = server.Log.ToString ().Length;
			string output = Play ("Root", Title (ToMain.Concat (new[] { Bonus, "frames 30", "click Main/UICanvas/RectMask/UIO_UI/bt_menu", "frames 30",
				"click Main/UICanvas/RectMask/UIO_menu/btn_mypage", "until はるか 600", "until ゆり 1" }).ToArray ()));
			Assert.Contains ("Main/Camera/MainCamera", output);
			Assert.Contains ("API Player/LoadUser -> result 0", server.Log.ToString ().Substring (before));
			Assert.DoesNotContain ("Tutorial/setName", server.Log.ToString ().Substring (before));
		}

		[Fact]
		public void AccountTransferMovesTheUserAndAWrongCodeIsRefused ()
		{
			string sess = Register ("old-device", "あおい").getString ("sess");
			string code = Api ("{\"ope\":\"Player/getTakeoverCode\",\"sess\":\"" + sess + "\"}").getString ("code");
			Api ("{\"ope\":\"Player/setMovePassword\",\"sess\":\"" + sess + "\",\"password\":\"pw12\"}");
			ThisDevice ("new-device");
			string[] Transfer (string typed, string shown) {
				return new[] { "click " + TitleUI + "btn_inheriting", "frames 10", "click " + TitleDialog + "btn_ctl_edit_01", "type " + TitleDialog + "win00002 " + typed,
					"click " + TitleDialog + "btn_ctl_edit_02", "type " + TitleDialog + "win00003 pw12", "click " + TitleDialog + "btn_ctl_yes", "until " + shown + " 300", Ok, "frames 10" };
			}
			Play ("Root", Title (Transfer ("WRONG", "引継ぎコードとパスワードが一致しませんでした。").Concat (new[] { "click " + TitleDialog + "bt_leftclose", "frames 10" })
				.Concat (Transfer (code, "データの引き継ぎが完了しました。")).ToArray ()));
			Assert.Equal (0, Api ("{\"ope\":\"Login/login\",\"sess\":\"\",\"udid\":\"new-device\"}").getInt ("result", -1));
			Assert.Equal (1100101, Api ("{\"ope\":\"Login/login\",\"sess\":\"\",\"udid\":\"old-device\"}").getInt ("result", -1));
		}

		[Fact]
		public void ClearCacheEmptiesTheCacheAndTheNextStartDownloadsAgain ()
		{
			ThisDevice ("device-c");
			Register ("device-c", "ななみ");
			Play ("Root", Title (ToMain));
			int downloads = server.Log.ToString ().Split ("game_resources").Length;
			Play ("Root", Title ("click " + TitleUI + "btn_cache", "frames 10", "click " + TitleDialog + "btn_ctl_yes", "until キャッシュデータのクリアが完了しました。 300"));
			Assert.False (Directory.Exists (Path.Combine (dir, "cache")) && Directory.EnumerateFiles (Path.Combine (dir, "cache"), "*", SearchOption.AllDirectories).Any ());
			Assert.Contains ("Main/Camera/MainCamera", Play ("Root", Title (ToMain)));
			Assert.Equal (2 * downloads - 1, server.Log.ToString ().Split ("game_resources").Length);
		}

		[Fact]
		public void ContactOpensTheContactPageWithTheUserCode ()
		{
			ThisDevice ("device-d");
			string code = Register ("device-d", "りん").getString ("user_code");
			string output = Play ("Root", Title ("click " + TitleUI + "btn_contact", "frames 30"));
			Assert.Matches ("WebViewObject.LoadURL: " + server.Url + ".*" + code + "\\r?\\n", output);
		}

		/// <summary>Maintenance and a newer version stop the title's login; a session-out and a day change end Main, also before its
		/// field is loaded (MyPage/check). The game logs exceptions of its own while it leaves Main (MainField's LateDrive after
		/// Release), so those runs are not checked for them.</summary>
		[Theory]
		[InlineData ("VELTERO_SERVER_MAINTENANCE", "1", "ただいまメンテナンス中です", "click MaintenanceDialog(Clone)/UICanvas/RectMask/UIO_Dialog/btn_ctl_title")]
		[InlineData ("VELTERO_SERVER_NEWER_VERSION", "1", "新しいバージョンがあります", "click MaintenanceDialog(Clone)/UICanvas/RectMask/UIO_Dialog/bt_leftclose")]
		[InlineData ("VELTERO_SERVER_SESSION_OUT", "Gift/GiftList", "サーバーとの通信が切れたため", Ok)]
		[InlineData ("VELTERO_SERVER_SESSION_OUT", "MyPage/check", "サーバーとの通信が切れたため", Ok)]
		[InlineData ("VELTERO_SERVER_DAY_CHANGE", "Gift/GiftList", "日付が変わりました", Ok)]
		public void ServerSettingsShowTheirDialogAndReturnToTitle (string setting, string value, string shown, string close)
		{
			ThisDevice ("device-e");
			Register ("device-e", "さくら");
			Environment.SetEnvironmentVariable (setting, value);
			bool inMain = value.Contains ('/');
			string output = Play (!inMain, "Root", Title (inMain ? Start : "frames 1", "until " + shown + " 1800", "frames 30", close, "frames 300", "dump"));
			Assert.Contains (inMain ? "\nTitle [" : "\nMaintenanceDialog(Clone) [", output);
			Assert.DoesNotContain ("\nMain [", output);
		}

		[Fact]
		public void SelectUserKeepsTheChosenUserAcrossSavesAndGoesToTitle ()
		{
			const string number = "SelectUser/Canvas/SelectUser/Window/Number/";
			string output = Play ("SelectUser", "send SelectUser onUserNumberPlus 41", "send SelectUser onStart", "frames 5", "dump Title/UICanvas");
			Assert.Contains ("Title/UICanvas", output);
			output = Play ("SelectUser", "dump " + number + "10", "send SelectUser onUserNumberPlus 100", "send SelectUser onStart", "frames 5");
			Assert.Contains ("text=\"4\"", output);
			Assert.Contains ("text=\"1\"", Play ("SelectUser", "dump " + number + "100"));
		}
	}
}
