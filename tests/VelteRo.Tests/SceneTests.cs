/*
 * Each test loads one scene into a fresh UnityPlayer.Player by its name, drives it with script
 * lines such as frames, click, type, send, set, add and drag, and then reads the resulting object
 * state, UI text or Engine.Log. The test instance sets a temporary run folder as VELTERO_RUN_DIR
 * in its constructor, and Dispose deletes that folder. Test parallelization is turned off for the
 * whole assembly because these tests change process-wide state: environment variables and, in one
 * test, the current directory.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace VelteRo.Tests
{
	/// <summary>The maker's test scenes, and the pieces that only a scene attaches, each loaded and driven as the player does.</summary>
	public class SceneTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for every test, so each test gets its own empty folder.
		/// </summary>
		readonly string dir = Directory.CreateTempSubdirectory ("velte").FullName;
		readonly UnityPlayer.Player player = new UnityPlayer.Player ();

		public SceneTests ()
		{
			UnityEngine.Debug.Quiet = true;
			// The player reads this variable, so it must be set before any Load.
			Environment.SetEnvironmentVariable ("VELTERO_RUN_DIR", dir);
		}
		public void Dispose ()
		{
			// Only the SDK override is cleared here; the next test's constructor overwrites
			// VELTERO_RUN_DIR anyway.
			Environment.SetEnvironmentVariable ("VELTERO_SDK_INT", null);
			Directory.Delete (dir, true);
		}

		string Text (string path) { return player.Find (path).GetComponent<Text> ().text; }
		/// <summary>
		/// A script line that succeeds answers with an empty string, and any other answer fails the
		/// test with that text as the difference.
		/// </summary>
		void Run (params string[] lines) { foreach (string l in lines) Assert.Equal ("", player.Run (l)); }

		[Fact]
		public void Test01PurchaseFailsAsTheUnpaidStoreAnswers ()
		{
			player.Load ("Norterix.Test01.Manager");
			// The store is initialised by clicking the button, and the purchase screen is checked
			// only after two more frames.
			Run ("frames 1", "click Canvas/Letterbox/LaunchedScene/IAPInitButton", "frames 2");
			Assert.True (player.Find ("Canvas/Letterbox/PurchaseScene").activeSelf);
			Run ("click Canvas/Letterbox/PurchaseScene/Button0");
			Assert.Equal ("購入中です", Text ("Canvas/Letterbox/Window/Text"));
			Run ("frames 2");
			// One frame is not enough here: the failure message replaces the in-progress text only
			// after two frames.
			Assert.Equal ("購入に失敗しました\n(PaymentDeclined)", Text ("Canvas/Letterbox/Window/Text"));
		}

		[Fact]
		public void Test02AsksForATakeoverCodeOnceTheSdkReachesOreo ()
		{
			// A value of 25 must leave the takeover code off, while 26 on a second load turns it
			// on and keeps the UDID, which is 16 lowercase hex digits.
			Environment.SetEnvironmentVariable ("VELTERO_SDK_INT", "25");
			player.Load ("Norterix.Test02.Manager");
			Run ("frames 1");
			string udid = Text ("Canvas/Letterbox/Udid");
			Assert.Matches ("^UDID:[0-9a-f]{16}$", udid);
			Assert.EndsWith ("False", Text ("Canvas/Letterbox/TakeoverCodeStatus"));

			Environment.SetEnvironmentVariable ("VELTERO_SDK_INT", "26");
			player.Load ("Norterix.Test02.Manager");
			Run ("frames 1");
			Assert.Equal (udid, Text ("Canvas/Letterbox/Udid"));
			Assert.EndsWith ("True", Text ("Canvas/Letterbox/TakeoverCodeStatus"));
			Run ("click Canvas/Letterbox/Button");
			// The button click switches the status back to False.
			Assert.EndsWith ("False", Text ("Canvas/Letterbox/TakeoverCodeStatus"));
		}

		[Fact]
		public void Test03ShowsTheReceivedToken ()
		{
			player.Load ("Norterix.Test03.Manager");
			// The check passes only if text containing this prefix appears within the limit of 5.
			Assert.True (player.Until ("Token=fcm-", 5));
		}

		[Fact]
		public void Test04FiltersByTheTypeTheButtonCyclesTo ()
		{
			player.Load ("Norterix.Test04.Manager");
			// The starting filter keeps the sign and the digits, so "+1a2b" becomes "+12".
			Run ("frames 1", "type Canvas/Letterbox/InputField +1a2b");
			Assert.Equal ("+12", player.Find ("Canvas/Letterbox/InputField").GetComponent<InputField> ().text);
			// Each click moves to the next filter type, so seven clicks go from 0 (Number) to 7
			// (Kana).
			for (int i = 0; i < 7; i++) Run ("click Canvas/Letterbox/Button");
			Assert.Equal ("Kana", Text ("Canvas/Letterbox/Text"));
			// The Kana filter drops the Latin letters and the last two characters.
			Run ("type Canvas/Letterbox/InputField abかなカナ漢字");
			Assert.Equal ("かなカナ", player.Find ("Canvas/Letterbox/InputField").GetComponent<InputField> ().text);
			// An eighth click wraps from 7 back to 0.
			Run ("click Canvas/Letterbox/Button");
			Assert.Equal ("Number", Text ("Canvas/Letterbox/Text"));
		}

		[Fact]
		public void Test05EncryptsWithEitherCipherAndWritesTheFile ()
		{
			string cwd = Directory.GetCurrentDirectory ();
			// The scene writes data.enc to the current directory, so the directory is pointed at
			// the temporary folder during the run and restored in finally.
			Directory.SetCurrentDirectory (dir);
			try {
				player.Load ("Norterix.Test05.Manager");
				Run ("frames 1", "type Canvas/Letterbox/InputFieldPlainData plain text", "type Canvas/Letterbox/InputFieldPassword secret");
				// The 10-byte text "plain text" pads to one 16-byte block, which gives 16 + 16 =
				// 32 for AES and 16 + 28 = 44 for XorCBC.
				foreach (int size in new[] { 32, 16 + 28 }) { // AES: IV block + one block; then XorCBC: one block + header and footer
					Run ("click Canvas/Letterbox/ButtonEncryption");
					string hex = Text ("Canvas/Letterbox/StaticEncryptedData/Text");
					byte[] file = File.ReadAllBytes ("data.enc");
					Assert.Equal (size, file.Length);
					// The hex text on screen may wrap over several lines, so its line breaks are
					// turned into spaces before it is compared with the file's bytes.
					Assert.Equal (string.Join (" ", file.Select (b => b.ToString ("X2"))), hex.Replace ("\n", " ").Trim ());
					// This click switches to the other cipher before the second pass of the loop.
					Run ("click Canvas/Letterbox/ButtonASE");
				}
			} finally {
				Directory.SetCurrentDirectory (cwd);
			}
		}

		[Fact]
		public void Test06HoldersLogBackEveryValue ()
		{
			player.Load ("Norterix.Test06.Manager");
			Run ("frames 1");
			Assert.Contains ("[Start] 102 SOLong Value = " + long.MinValue, Engine.Log);
			Assert.Contains ("[Start] 101 DOSbyte Value = 127, Value = 127", Engine.Log);
			Assert.Contains ("[Start] 102 DOString Value = お久しぶりです。ご機嫌いかがでしょうか？, Value = お久しぶりです。ご機嫌いかがでしょうか？", Engine.Log);
			// Exactly 30 Start lines are expected in the log, not just the three sampled above.
			Assert.Equal (30, Engine.Log.Count (l => l.StartsWith ("[Start]")));
		}

		[Fact]
		public void ZalnelinOpensAndClosesTheWebViewTwice ()
		{
			player.Load ("Zalnelin.Manager");
			// The web view must exist after 149 frames and be gone two frames later; 300 more
			// frames cover a second open-and-close cycle.
			Run ("frames 149");
			Assert.NotNull (UnityEngine.Object.FindObjectOfType<WebViewObject> ());
			Run ("frames 2");
			Assert.Null (UnityEngine.Object.FindObjectOfType<WebViewObject> ());
			Run ("frames 300");
			Assert.Equal (2, Engine.Log.Count (l => l == "WebViewObject.LoadURL: http://m.yahoo.co.jp"));
			Assert.Equal (2, Engine.Log.Count (l => l.StartsWith ("WebViewObject destroyed")));
			Assert.Equal (2, Engine.Roots ().Count (r => r.name == "WebViewObject"));
		}
	

		/// <summary>
		/// This returns the sprite name shown in the numbered child slot of ImageNumber.
		/// </summary>
		string Digit (int slot) { return player.Find ("ImageNumber/" + slot).GetComponent<Image> ().sprite.name; }

		[Fact]
		public void ImageNumberShowsTheDigitsInItsSlots ()
		{
			player.Load ("VelteRo.ImageNumber");
			Run ("send ImageNumber SetNumber 305");
			// LEFT: the lowest digit from the first slot shown on; the first two slots of five hidden.
			Assert.False (player.Find ("ImageNumber/2").activeSelf);
			// 305 shows its digits 5, 0 and 3 in slots 3 to 5.
			Assert.Equal (new[] { "Images5", "Images0", "Images3" }, new[] { Digit (3), Digit (4), Digit (5) });
			Run ("set ImageNumber mode RIGHT_ZERO", "send ImageNumber SetNumber 42");
			// In RIGHT_ZERO mode 42 fills all five slots, with its two digits first and zeros
			// after them.
			Assert.Equal (new[] { "Images2", "Images4", "Images0", "Images0", "Images0" }, new[] { Digit (1), Digit (2), Digit (3), Digit (4), Digit (5) });
		}

		[Fact]
		public void TextBalloonTakesItsChildsSizeAtLeast140Wide ()
		{
			player.Load ("VelteRo.TextBalloon");
			Run ("set TextBalloon/DummyBalloon sizeDelta 90,40", "frames 1");
			// A 90-wide child gives a width of 140, and the height of 40 is taken unchanged.
			Assert.Equal (new Vector2 (140, 40), ((RectTransform)player.Find ("TextBalloon").transform).sizeDelta);
			Run ("set TextBalloon/DummyBalloon sizeDelta 200,60", "frames 1");
			Assert.Equal (new Vector2 (200, 60), ((RectTransform)player.Find ("TextBalloon").transform).sizeDelta);
		}

		[Fact]
		public void GetAffectionEffectFliesToItsTargetAndFinishes ()
		{
			player.Load ("VelteRo.GetAffectionEffect");
			Run ("send GetAffectionEffect SetInit 0,0,0 3,1,6", "send GetAffectionEffect Drive", "frames 24");
			// At its end the flight is on the target, lifted 0.02 a frame as it goes.
			Vector3 end = player.Find ("GetAffectionEffect/affection(Clone)").transform.position;
			// A tolerance of 0.001 absorbs float drift over the 24 frames.
			Assert.True (Vector3.Distance (new Vector3 (3, 1.02f, 6), end) < 0.001f, end.ToString ());
			Run ("frames 50");
			// After 50 more frames the component reports that it has finished and its clone is
			// gone.
			Assert.True (player.Find ("GetAffectionEffect").GetComponent<GetAffectionEffect> ().isFinish);
			Assert.Null (player.Find ("GetAffectionEffect/affection(Clone)"));
		}

		[Fact]
		public void ItemControllerLimitedHidesTheItemsPastItsMax ()
		{
			player.Load ("SmoothScrollRect");
			// A GraphicRaycaster is added so the drag from y 300 to y 1300 reaches the scroll
			// view, and 60 frames let the scroll settle.
			Run ("add SmoothScrollRect UnityEngine.UI.GraphicRaycaster", "add SmoothScrollRect/m_Content ItemControllerLimited", "frames 1", "drag 375 300 375 1300", "frames 60");
			Text[] items = player.Find ("SmoothScrollRect/m_Content").GetComponentsInChildren<Text> (true);
			// Scrolled on to indices 26..34 with max 30: 26..29 show, the five items given 30..34 are hidden.
			Assert.Equal (new[] { "26", "27", "28", "29" }, items.Where (t => t.gameObject.activeInHierarchy).Select (t => t.text).OrderBy (int.Parse));
			Assert.Equal (5, items.Count (t => !t.gameObject.activeInHierarchy));
		}
	}
}
