/*
 * Checks FileDownloader's cache work against an HttpListener on a loopback port, each test in its
 * own temporary run directory. Serve, on a pool thread, logs each requested path in asked and
 * answers from served, with 404 for unknown paths or 500 for everything once fail is set. Check
 * zips served into a download list of name, length and FNV1 hash, registers it, then steps engine
 * frames until the downloader leaves CONNECTING.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using VelteRo.FileCache;
using Xunit;

namespace VelteRo.Tests
{
	/// <summary>The CDN cache as FileDownloader drives it, against a loopback server.</summary>
	public class FileCacheTests : IDisposable
	{
		readonly string dir = Directory.CreateTempSubdirectory ("velte").FullName;
		readonly HttpListener http = new HttpListener ();
		readonly Dictionary<string, byte[]> served = new Dictionary<string, byte[]> ();
		readonly List<string> asked = new List<string> ();
		bool fail;

		public FileCacheTests ()
		{
			UnityEngine.Debug.Quiet = true;
			Environment.SetEnvironmentVariable ("VELTERO_RUN_DIR", dir);
			Engine.Reset ();
			Utils.File.Init ();
			// Port 0 lets the system pick a free port; the probe is stopped so HttpListener can
			// bind that port.
			TcpListener probe = new TcpListener (IPAddress.Loopback, 0);
			probe.Start ();
			string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop ();
			http.Prefixes.Add (url);
			http.Start ();
			Task.Run (Serve);
			FileCache3.CDN.Init ("test");
			FileCache3.CDN.SetUrl (url + "res/");
			FileCache3.CDN.SetDownloadLimit (2);
		}
		public void Dispose ()
		{
			http.Close ();
			Directory.Delete (dir, true);
		}

		async Task Serve ()
		{
			while (true) {
				HttpListenerContext c;
				// Closing the listener in Dispose makes the pending GetContextAsync throw, which
				// ends this loop.
				try { c = await http.GetContextAsync (); } catch (Exception) { return; }
				// For example "/res/csv/a.csv" becomes "csv/a.csv", the key used in served.
				string path = c.Request.Url.AbsolutePath.Substring ("/res/".Length);
				lock (asked) asked.Add (path);
				byte[] body;
				if (fail || !served.TryGetValue (path, out body)) {
					c.Response.StatusCode = fail ? 500 : 404;
					body = new byte[0];
				}
				c.Response.OutputStream.Write (body, 0, body.Length);
				c.Response.Close ();
			}
		}

		// Registers the served files as a zipped list, then runs FileDownloader.CheckFile to its end.
		FileDownloader.Status Check (params string[] names)
		{
			MemoryStream zip = new MemoryStream ();
			// The stream is left open so ToArray can read it after the archive, written out on
			// dispose, is closed.
			using (ZipArchive z = new ZipArchive (zip, ZipArchiveMode.Create, true))
			using (StreamWriter w = new StreamWriter (z.CreateEntry ("dllist.txt").Open ()))
				foreach (var f in served)
					w.Write ("{0}\t{1}\t{2:x8}\n", f.Key, f.Value.Length, Norterix.YT.Security.FNV1.Compute (f.Value));
			FileCache3.CDN.RegisterDLs (zip.ToArray ());
			Assert.True (FileCache3.CDN.IsRegisteredDLs ());

			FileDownloader dl = new GameObject ().AddComponent<FileDownloader> ();
			dl.StartCoroutine (dl.CheckFile (names.ToList ()));
			Stopwatch clock = Stopwatch.StartNew ();
			// The 60-second cap keeps a stalled download from hanging the test; the status
			// returned may then still be CONNECTING.
			while (dl.status == FileDownloader.Status.CONNECTING && clock.Elapsed.TotalSeconds < 60)
				Engine.Frame ();
			return dl.status;
		}
		static byte[] Bytes (string s) { return Encoding.UTF8.GetBytes (s); }
		static byte[] Cached (string name) { return Utils.File.Load (FileDownloader.CachePath (name)); }

		[Fact]
		public void FetchesMissingAndBadFilesAndLeavesGoodOnes ()
		{
			served ["csv/missing.csv"] = Bytes ("new file");
			served ["csv/bad.csv"] = Bytes ("right bytes");
			served ["img/good.png"] = Bytes ("good bytes");
			Utils.File.Save (FileDownloader.CachePath ("csv/bad.csv"), Bytes ("wrong bytes"), true);
			Utils.File.Save (FileDownloader.CachePath ("img/good.png"), served ["img/good.png"], true);

			Assert.Equal (FileDownloader.Status.SUCCESSED, Check ("csv/missing.csv", "csv/bad.csv", "img/good.png"));
			// The cached good.png matches its served bytes, so it is never requested; sorting
			// makes the check independent of the order of downloads running two at a time.
			Assert.Equal (new[] { "csv/bad.csv", "csv/missing.csv" }, asked.OrderBy (p => p, StringComparer.Ordinal));
			foreach (var f in served) Assert.Equal (f.Value, Cached (f.Key));
			float rate;
			Assert.Equal (Workspace.DownloadState.Success, FileCache3.CDN.GetDownloadState (out rate));
			Assert.Equal (1f, rate);
			Assert.False (FileCache3.CDN.HasNeedToDownload ());
		}

		[Fact]
		public void ServerErrorIsANetworkError ()
		{
			served ["csv/a.csv"] = Bytes ("a");
			fail = true;
			Assert.Equal (FileDownloader.Status.FAILED, Check ("csv/a.csv"));
			float rate;
			Assert.Equal (Workspace.DownloadState.NetworkError, FileCache3.CDN.GetDownloadState (out rate));
			Assert.True (FileCache3.CDN.HasNeedToDownload ());
			Assert.Null (Cached ("csv/a.csv"));
			Assert.Equal (3, asked.Count); // one try for each of FileDownloader's three passes
		}
	}
}
