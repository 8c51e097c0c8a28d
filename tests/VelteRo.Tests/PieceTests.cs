using System;
using System.IO;
using System.Net.Http;
using System.Text;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace VelteRo.Tests
{
	/// <summary>The pieces that only a scene attaches, each on the object the player makes for it (or attached in the running Main).</summary>
	public class PieceTests : IDisposable
	{
		readonly string dir = Directory.CreateTempSubdirectory ("velte-piece").FullName;
		readonly UnityPlayer.Player player = new UnityPlayer.Player ();

		public PieceTests ()
		{
			UnityEngine.Debug.Quiet = true;
			Environment.SetEnvironmentVariable ("VELTERO_RUN_DIR", dir);
		}
		public void Dispose ()
		{
			Environment.SetEnvironmentVariable ("VELTERO_SERVER", null);
			Directory.Delete (dir, true);
		}

		void Run (params string[] lines) { foreach (string l in lines) Assert.Equal ("", player.Run (l)); }
		string Digit (int slot) { return player.Find ("ImageNumber/" + slot).GetComponent<Image> ().sprite.name; }

		[Fact]
		public void ImageNumberShowsTheDigitsInItsSlots ()
		{
			player.Load ("VelteRo.ImageNumber");
			Run ("send ImageNumber SetNumber 305");
			// LEFT: the lowest digit from the first slot shown on; the first two slots of five hidden.
			Assert.False (player.Find ("ImageNumber/2").activeSelf);
			Assert.Equal (new[] { "Images5", "Images0", "Images3" }, new[] { Digit (3), Digit (4), Digit (5) });
			Run ("set ImageNumber mode RIGHT_ZERO", "send ImageNumber SetNumber 42");
			Assert.Equal (new[] { "Images2", "Images4", "Images0", "Images0", "Images0" }, new[] { Digit (1), Digit (2), Digit (3), Digit (4), Digit (5) });
		}

		[Fact]
		public void TextBalloonTakesItsChildsSizeAtLeast140Wide ()
		{
			player.Load ("VelteRo.TextBalloon");
			Run ("set TextBalloon/DummyBalloon sizeDelta 90,40", "frames 1");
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
			Assert.True (Vector3.Distance (new Vector3 (3, 1.02f, 6), end) < 0.001f, end.ToString ());
			Run ("frames 50");
			Assert.True (player.Find ("GetAffectionEffect").GetComponent<GetAffectionEffect> ().isFinish);
			Assert.Null (player.Find ("GetAffectionEffect/affection(Clone)"));
		}

		[Fact]
		public void CursorSnapsToTheFloorCellClampedInsideTheShop ()
		{
			string data = AppContext.BaseDirectory;
			while (!File.Exists (Path.Combine (data, "VelteRo.sln"))) data = Path.GetDirectoryName (data);
			Server server = new Server (0, Path.Combine (data, "data"), Path.Combine (dir, "server-state.json")) { Log = new StringWriter () }.Start ();
			try {
				Environment.SetEnvironmentVariable ("VELTERO_SERVER", server.Url);
				string sess = Api (server, "{\"ope\":\"Login/regist\",\"sess\":\"\",\"udid\":\"piece\"}").getString ("sess");
				Api (server, "{\"ope\":\"Tutorial/setName\",\"sess\":\"" + sess + "\",\"name\":\"みお\",\"sname\":\"ゆり\",\"birthday\":412,\"step\":100}");
				Api (server, "{\"ope\":\"Tutorial/end\",\"sess\":\"" + sess + "\"}");
				File.WriteAllText (Path.Combine (dir, "android_id"), "piece");
				player.Load ("Root");
				Run ("frames 200", "click Title/UICanvas/RectMask/UIO_Title/box00000", "frames 1500", "add Main/Main3D/UIEffect VelteRo.Cursor");
				Transform cursor = player.Find ("Main/Main3D/UIEffect").transform;
				Run ("touch 375 500");  // on the floor at (4.39, 4.39) of the 8×8 shop: the centre of its cell
				Assert.Equal (new Vector3 (4.5f, 0, 4.5f), cursor.position);
				Run ("touch 0 0");      // (8.71, 6.33): x past its 8 cells
				Assert.Equal (new Vector3 (7.5f, 0, 6.5f), cursor.position);
				Run ("touch 0 1334");   // (0.37, -2.01): z before its first cell
				Assert.Equal (new Vector3 (0.5f, 0, 0.5f), cursor.position);
			} finally {
				server.Stop ();
			}
		}
		static jp_co_norterix_data.JSON2Object Api (Server server, string json)
		{
			byte[] key = Encoding.UTF8.GetBytes ("ENCODE_KEY_PLACEHOLDER");
			byte[] body = Encoding.UTF8.GetBytes (json);
			for (int i = 0; i < body.Length; i++) body [i] ^= key [i % key.Length];
			byte[] reply = new HttpClient ().PostAsync (server.Url + "100/if/ms_if.php", new ByteArrayContent (body)).Result.Content.ReadAsByteArrayAsync ().Result;
			for (int i = 0; i < reply.Length; i++) reply [i] ^= key [i % key.Length];
			return jp_co_norterix_data.JSON2Parser.parseObject (Encoding.UTF8.GetString (reply));
		}
	}
}
