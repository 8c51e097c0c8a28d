using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace VelteRo.Tests
{
	public class ZipTests
	{
		[Fact]
		public void LoadReadsStoredAndDeflatedEntries()
		{
			byte[] stored = Encoding.UTF8.GetBytes ("stored as it is");
			// Long repeated text, so Optimal really deflates this entry.
			byte[] deflated = Encoding.UTF8.GetBytes (string.Concat (Enumerable.Repeat ("compress me, ", 2000)));
			MemoryStream ms = new MemoryStream ();
			// Disposing the archive writes its central directory; leaveOpen keeps the stream
			// available for ToArray afterwards.
			using (ZipArchive zip = new ZipArchive (ms, ZipArchiveMode.Create, true)) {
				using (Stream s = zip.CreateEntry ("a.txt", CompressionLevel.NoCompression).Open ()) {
					s.Write (stored, 0, stored.Length);
				}
				using (Stream s = zip.CreateEntry ("dir/b.txt", CompressionLevel.Optimal).Open ()) {
					s.Write (deflated, 0, deflated.Length);
				}
			}
			byte[] data = ms.ToArray ();
			Assert.Equal (0, data [8]); // method 0: the first entry really is stored

			Dictionary<string, byte[]> files = new Dictionary<string, byte[]> ();
			Assert.True (Utils.Zip.Load (files, data, Encoding.UTF8));

			Assert.Equal (2, files.Count);
			Assert.Equal (stored, files ["a.txt"]);
			// Keys keep the folder part of the entry name.
			Assert.Equal (deflated, files ["dir/b.txt"]);
		}
	}
}
