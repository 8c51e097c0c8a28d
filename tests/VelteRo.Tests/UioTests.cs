/*
 * Builds a small binary .uio layout in memory with a fluent writer, loads it through
 * UIOHelper.LoadBinary under a new canvas, and checks what the loader produces. The writer keeps a
 * shared string table and a buffer of spot records. Each spot method appends one record and
 * returns the writer, and Bytes then wraps the records in the header, string table, ENV and SPOT
 * sections. The test looks spots up by name, checks parent and child links, probes touch hits at
 * edge coordinates, changes text and builds a button area, expecting no engine errors.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Type = UIO.Type;

namespace VelteRo.Tests
{
	/// <summary>A small .uio made here, loaded the way the game loads its layouts.</summary>
	public class UioTests
	{
		/// <summary>Writes .uio version 991 as UIOScene.Load reads it: big-endian ints, strings as
		/// indexes into a table of newline-ended lines.</summary>
		class Uio
		{
			readonly List<string> strings = new List<string> ();
			readonly MemoryStream spots = new MemoryStream ();
			int count;
			/// <summary>
			/// Strings are deduplicated and only ever appended, so an index never changes; the
			/// first S("NONE_NAME") returns 0 and every later call with it returns 0 too.
			/// </summary>
			int S (string s) { if (!strings.Contains (s)) strings.Add (s); return strings.IndexOf (s); }
			/// <summary>
			/// Writes each value as four big-endian bytes, high byte first; 991 becomes 00 00 03
			/// DF.
			/// </summary>
			static void Int (Stream o, params int[] v) { foreach (int x in v) o.Write (new[] { (byte)(x >> 24), (byte)(x >> 16), (byte)(x >> 8), (byte)x }, 0, 4); }
			void Tag (string t) { spots.Write (Encoding.ASCII.GetBytes (t), 0, 4); }
			// Type tag, group, parent, name, attribute, animation and group attributes, align byte.
			void Head (string tag, string name, string parent, int attr)
			{
				// Counting here keeps the SPOT count written by Bytes equal to the number of
				// records in spots.
				count++; Tag (tag);
				Int (spots, S ("NONE_NAME"), S (parent), S (name), attr, 0, 0);
				spots.WriteByte (1);
			}
			void NoKeys () { spots.WriteByte (0); Int (spots, 0); }
			public Uio Dummy (string name, int x, int y, int w, int h)
			{
				Head ("DMMY", name, "NONE_NAME", 0);
				Int (spots, x, y, w, h, S ("NONE_NAME"), 0, 0, w, h, 0, 0); NoKeys (); return this;
			}
			public Uio Text (string name, int x, int y, int w, int h, int size, string text)
			{
				Head ("TEXT", name, "NONE_NAME", 0);
				Int (spots, x, y, w, h, 0, size, size, 0, 0);
				spots.Write (new byte[] { 255, 255, 255 }, 0, 3); Int (spots, S (text)); NoKeys (); return this;
			}
			public Uio Control (string name, string parent, int attr, int x, int y, int w, int h)
			{
				Head ("CTRL", name, parent, attr);
				Int (spots, 0, 0, x, y, w, h, 0); NoKeys (); return this;
			}
			public byte[] Bytes (int width, int height)
			{
				MemoryStream o = new MemoryStream ();
				o.Write (Encoding.ASCII.GetBytes ("UIO VER "), 0, 8); Int (o, 991, 0);
				// Every string ends with a newline, and one zero byte after the last string ends
				// the table.
				byte[] table = Encoding.UTF8.GetBytes (string.Concat (strings.ConvertAll (s => s + "\n")) + "\0");
				o.Write (table, 0, table.Length);
				o.Write (Encoding.ASCII.GetBytes ("ENV "), 0, 4); Int (o, width, height);
				o.Write (new byte[24], 0, 24); Int (o, 0);
				// The spot records follow the count directly, in the order they were added.
				o.Write (Encoding.ASCII.GetBytes ("SPOT"), 0, 4); Int (o, count);
				spots.WriteTo (o);
				return o.ToArray ();
			}
		}

		[Fact]
		public void LoadBinaryFindsSpotsLinksParentsAndHitsTouchControls ()
		{
			// Resetting first means the Errors list checked at the end holds only what this test
			// raised.
			Engine.Reset ();
			UnityEngine.Debug.Quiet = true;
			byte[] data = new Uio ()
				.Dummy ("spot_web", 20, 30, 200, 100)
				.Text ("txt_title", 40, 50, 300, 40, 20, "Hello")
				.Control ("panel", "NONE_NAME", 0, 0, 400, 750, 300)
				.Control ("btn_ok", "panel", (int)UIO.Attribute.Control.Touch, 100, 500, 200, 80)
				.Bytes (750, 1334);

			CanvasScaler scaler = new GameObject ("UICanvas").AddComponent<CanvasScaler> ();
			RectTransform layer = new GameObject ("UIO_Dialog").AddComponent<RectTransform> ();
			layer.SetParent (scaler.transform, false);
			UIOHelper uio = UIOHelper.LoadBinary ("test.uio", data, scaler, layer, UIOHelper.UIOPrefab ());
			uio.Setup (new Texture[0]);

			Assert.Equal (750, uio.m_width);
			Assert.Equal (1334, uio.m_height);
			Assert.Equal ("test.uio", uio.m_uioObject.name);

			UIO.UIOSpot web = uio.FindSpot ("spot_web");
			Assert.Equal ((int)Type.Dummy, web.m_type);
			Assert.Equal (new[] { 20, 30, 200, 100 }, new[] { web.m_x, web.m_y, web.m_width, web.m_height });
			Assert.Null (uio.FindSpot ("missing"));

			UIO.UIOSpot panel = uio.FindSpot ("panel"), ok = uio.FindSpot ("btn_ok");
			Assert.Equal ((int)Type.Control, ok.m_type);
			Assert.Same (panel, ok.m_pSpotParent);
			Assert.Same (ok, panel.m_pSpotChild);
			// The panel names NONE_NAME as its parent, so it gets no parent spot.
			Assert.Null (panel.m_pSpotParent);

			// Only the touch control counts; its left and top edges hit, its right and bottom miss.
			Assert.Same (ok, uio.TouchSpot (100, 500));
			Assert.Same (ok, uio.TouchSpot (299, 579));
			Assert.Null (uio.TouchSpot (300, 520));
			Assert.Null (uio.TouchSpot (150, 580));
			Assert.Null (uio.TouchSpot (99, 520));
			// This point lies inside the panel (x 0 to 749, y 400 to 699) but outside btn_ok, and
			// the panel has attribute 0, so nothing is hit.
			Assert.Null (uio.TouchSpot (50, 450));

			UIO.UIOSpot title = uio.FindSpot ("txt_title");
			Assert.Equal ((int)Type.Text, title.m_type);
			Assert.Equal ("Hello", title.m_text);
			Assert.Equal (20, title.m_fontSize);
			Assert.True (title.m_textWidth > 0);
			// A line break code at the end of the text is measured as a line of its own.
			uio.SetText ("txt_title", "Bye@n");
			uio.SetText ("txt_title", "Bye");
			Assert.Equal ("Bye", title.m_text);
			// A name with no spot is passed over without an error, as the final Assert.Empty
			// shows.
			uio.SetText ("missing", "ignored");

			// A button area made from the spot sits at its top-left corner, y negated.
			RectTransform area = uio.CreateSpotObject ("btn_ok").GetComponent<RectTransform> ();
			Assert.Equal (new Vector2 (100, -500), area.anchoredPosition);
			// The size delta is the spot's width and height, 200 by 80.
			Assert.Equal (new Vector2 (200, 80), area.sizeDelta);
			Assert.Same (layer, area.parent);
			Assert.Null (uio.CreateSpotObject ("missing"));
			Assert.Empty (Engine.Errors);
		}
	}
}
