using System;
using System.IO;
using System.Linq;
using UnityEngine.UI;
using Xunit;

namespace VelteRo.Tests
{
	/// <summary>The scroll pieces that only a scene attaches, run on the player as the README shows.</summary>
	public class ScrollPieceTests : IDisposable
	{
		readonly string dir = Directory.CreateTempSubdirectory ("velte").FullName;
		readonly UnityPlayer.Player player = new UnityPlayer.Player ();

		public ScrollPieceTests ()
		{
			UnityEngine.Debug.Quiet = true;
			Environment.SetEnvironmentVariable ("VELTERO_RUN_DIR", dir);
		}
		public void Dispose () { Directory.Delete (dir, true); }

		[Fact]
		public void ItemControllerLimitedHidesTheItemsPastItsMax ()
		{
			player.Load ("SmoothScrollRect");
			foreach (string l in new[] { "add SmoothScrollRect UnityEngine.UI.GraphicRaycaster", "add SmoothScrollRect/m_Content ItemControllerLimited", "frames 1", "drag 375 300 375 1300", "frames 60" })
				Assert.Equal ("", player.Run (l));
			Text[] items = player.Find ("SmoothScrollRect/m_Content").GetComponentsInChildren<Text> (true);
			// Scrolled on to indices 26..34 with max 30: 26..29 show, the five items given 30..34 are hidden.
			Assert.Equal (new[] { "26", "27", "28", "29" }, items.Where (t => t.gameObject.activeInHierarchy).Select (t => t.text).OrderBy (int.Parse));
			Assert.Equal (5, items.Count (t => !t.gameObject.activeInHierarchy));
		}
	}
}
