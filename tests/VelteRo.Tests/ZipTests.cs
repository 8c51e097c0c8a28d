/*
 * Tests two readers. Utils.Zip.Load gets an archive built with System.IO.Compression that holds
 * one stored entry and one deflated entry. The image and stream readers get data that ends too
 * early, and they must throw rather than read past the end.
 */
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
			// Two thousand repeats give Optimal plenty to compress, so this entry ends up
			// deflated.
			byte[] deflated = Encoding.UTF8.GetBytes (string.Concat (Enumerable.Repeat ("compress me, ", 2000)));
			MemoryStream ms = new MemoryStream ();
			using (ZipArchive zip = new ZipArchive (ms, ZipArchiveMode.Create, true)) {
				using (Stream s = zip.CreateEntry ("a.txt", CompressionLevel.NoCompression).Open ()) {
					s.Write (stored, 0, stored.Length);
				}
				using (Stream s = zip.CreateEntry ("dir/b.txt", CompressionLevel.Optimal).Open ()) {
					s.Write (deflated, 0, deflated.Length);
				}
			}
			// The bytes are taken only after the using block ends, since disposing the archive
			// writes its central directory; leaveOpen keeps ms usable for that.
			byte[] data = ms.ToArray ();
			Assert.Equal (0, data [8]); // method 0: the first entry really is stored

			Dictionary<string, byte[]> files = new Dictionary<string, byte[]> ();
			Assert.True (Utils.Zip.Load (files, data, Encoding.UTF8));

			Assert.Equal (2, files.Count);
			Assert.Equal (stored, files ["a.txt"]);
			Assert.Equal (deflated, files ["dir/b.txt"]);
		}

		[Fact]
		public void AnImageCutShortIsRefusedNotReadAsZeros()
		{
			// A JPEG cut inside its frame header, before the height and width.
			Assert.Throws<System.IndexOutOfRangeException> (() => Util.CreateTexture2D (new byte[] { 0xFF, 0xD8, 0xFF, 0xC0, 0x00, 0x11, 0x08 }));
			DataInputStream stream = new DataInputStream (new byte[] { 0xFF });
			stream.ReadInt8 ();
			Assert.Throws<System.IndexOutOfRangeException> (() => stream.ReadInt8 ());
			// The failed read leaves the offset at 1, just past the only byte.
			Assert.Equal (1, stream.offest);
		}
	}
}
