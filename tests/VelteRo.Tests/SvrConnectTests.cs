/*
 * The client's API requests are sent to an HttpListener on a free loopback port, which is found by
 * briefly binding a TcpListener to port 0. Serve answers on a background task and records each
 * request path with its decoded body. Run starts the Connect coroutine on a throwaway
 * MonoBehaviour and steps engine frames until the request finishes or 300 frames pass. A separate
 * test feeds CsvLeader a CSV that starts with a UTF-8 BOM.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using jp_co_norterix_data;
using UnityEngine;
using VelteRo;
using Xunit;

namespace VelteRo.Tests
{
	/// <summary>The API request as the client sends it and its reading of the reply, against a loopback listener.</summary>
	public class SvrConnectTests : IDisposable
	{
		/// <summary>
		/// This empty component exists only so that StartCoroutine has a MonoBehaviour to run on.
		/// </summary>
		class Host : MonoBehaviour { }

		static readonly byte[] Key = Encoding.UTF8.GetBytes ("ENCODE_KEY_PLACEHOLDER");
		readonly HttpListener listener = new HttpListener ();
		readonly List<string> bodies = new List<string> ();
		readonly string prefix;

		public SvrConnectTests ()
		{
			UnityEngine.Debug.Quiet = true;
			Engine.Reset ();
			TcpListener probe = new TcpListener (IPAddress.Loopback, 0);
			probe.Start ();
			prefix = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop ();
			listener.Prefixes.Add (prefix);
			listener.Start ();
			Environment.SetEnvironmentVariable ("VELTERO_SERVER", prefix);
			ConstData.SetServer (0);
			ConstData.SetServerVersion ("100");
			// Clearing the session here keeps a session saved by an earlier test out of the sess
			// field.
			SvrConnect.SessionClear ();
		}
		public void Dispose () { listener.Close (); Environment.SetEnvironmentVariable ("VELTERO_SERVER", null); }

		static byte[] Xor (byte[] data)
		{
			// XOR is its own inverse, so this one in-place routine both decodes requests and
			// encodes replies.
			for (int i = 0; i < data.Length; i++) data [i] ^= Key [i % Key.Length];
			return data;
		}

		/// <summary>Answers each request with the reply (XOR-ed), or with the status when it is not 200.</summary>
		void Serve (int status, params string[] replies)
		{
			Task.Run (() => {
				for (int i = 0; ; i++) {
					HttpListenerContext c;
					// GetContext throws once Dispose closes the listener, and that ends the loop.
					try { c = listener.GetContext (); } catch { return; }
					MemoryStream body = new MemoryStream ();
					c.Request.InputStream.CopyTo (body);
					lock (bodies) bodies.Add (c.Request.Url.AbsolutePath + " " + Encoding.UTF8.GetString (Xor (body.ToArray ())));
					c.Response.StatusCode = status;
					// The reply index is capped at the last reply, so with two replies the third
					// and later requests get the second one; with no replies the body is empty.
					byte[] reply = Xor (Encoding.UTF8.GetBytes (replies.Length > 0 ? replies [Math.Min (i, replies.Length - 1)] : ""));
					c.Response.OutputStream.Write (reply, 0, reply.Length);
					c.Response.Close ();
				}
			});
		}

		static SvrConnect Run (SvrConnect connect)
		{
			new GameObject ("host").AddComponent<Host> ().StartCoroutine (connect.Connect ());
			// The 300-frame cap makes a stuck connection fail the assertions instead of hanging
			// the test.
			for (int i = 0; i < 300 && connect.status != SvrConnect.Status.FINISHED; i++) Engine.Frame ();
			return connect;
		}

		[Fact]
		public void SendsTheOperationXoredAndKeepsTheSessionOfTheReply ()
		{
			Serve (200, "{\"result\":0,\"sess\":\"s-1\",\"gift\":[]}", "{\"result\":0}");
			SvrConnect first = Run (SvrConnect.GiftList ());
			Assert.Equal (SvrConnect.Result.SUCCESSED, first.result);
			JSON2Object reply = first.GetResponceJson ();
			Assert.Equal (0, reply.getInt ("result", -1));
			Assert.Equal (0, reply.getJSON2Array ("gift").size ());

			Run (SvrConnect.ReceiveGift (new List<int> { 7, 9 }));
			// bodies[1] is the second request, and its path is cut off at the first space so that
			// only the JSON is parsed.
			JSON2Object sent = JSON2Parser.parseObject (bodies [1].Substring (bodies [1].IndexOf (' ') + 1));
			Assert.StartsWith ("/100/if/ms_if.php ", bodies [0]);
			Assert.Equal ("Gift/ReceiveGift", sent.getString ("ope"));
			Assert.Equal ("s-1", sent.getString ("sess"));
			Assert.Contains ("[7,9]", bodies [1]);
		}

		[Fact]
		public void FailsAfterItsRetriesWhenTheServerErrs ()
		{
			Serve (500);
			SvrConnect connect = Run (SvrConnect.GiftList ());
			Assert.Equal (SvrConnect.Result.FAILED, connect.result);
			Assert.False (string.IsNullOrEmpty (connect.error));
			// Each 500 answer is logged as one request, so three bodies mean three attempts.
			Assert.Equal (3, bodies.Count);
		}
	}

	public class CsvLeaderTests
	{
		[Fact]
		public void ReadsTheHeaderWithoutItsBomAndSkipsCommentAndEmptyRows ()
		{
			// These three bytes are the UTF-8 byte order mark.
			byte[] bom = { 0xef, 0xbb, 0xbf };
			byte[] text = Encoding.UTF8.GetBytes ("id,name,flag\r\n// a comment\r\n1,one,1\r\n\r\n2,two\r\n");
			byte[] data = new byte[bom.Length + text.Length];
			bom.CopyTo (data, 0);
			text.CopyTo (data, bom.Length);

			CsvLeader csv = CsvLeader.Create (data);

			// The comment row and the empty row are skipped, which leaves two data rows.
			Assert.Equal (2, csv.Count ());
			Assert.Equal (1, csv.GetInt (0, "id"));
			Assert.Equal ("two", csv.GetString (1, "name"));
			Assert.True (csv.GetBool (0, "flag"));
			// Row "2,two" has no flag field, and like an out-of-range row or an unknown column it
			// reads as an empty string.
			Assert.Equal (string.Empty, csv.GetString (1, "flag"));
			Assert.Equal (string.Empty, csv.GetString (2, "id"));
			Assert.Equal (string.Empty, csv.GetString (0, "missing"));
		}
	}
}
