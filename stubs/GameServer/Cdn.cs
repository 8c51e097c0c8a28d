// Stands in for the game's CDN: cgi-bin/file_loader.php (the download list dllist/dllist.zip) and
// game_resources/<path> (the files), served from the data folder's game_resources/.
using System.Collections.Specialized;
using System.Text;

namespace GameServer
{
	// Which files are served encrypted, read from the client: the downloader (FileCache.Workspace) saves
	// each file as it was served, and the game reads most of them back through Util.LoadCacheFile, which
	// XorCBC-decrypts them under Util's CDN_ENCRYPT_KEY (the master CSVs, UIO zips, images, stories, emote
	// zips). Only the asset bundles, whose paths all start with FileName.AssetBundlePath "AssetBundlesAnd/",
	// are opened straight from the cache path (AssetBundle.LoadFromFileAsync(FileName.*AssetCache)).
	// So: a path under AssetBundlesAnd/ is served as it is, every other file XorCBC-encrypted (Util.Encrypt);
	// an empty file, which XorCBC cannot encrypt, as it is. The list gives size and FNV-1 of the bytes as
	// served. Encryption draws a random block (XorCBC takes none from its caller), so the encrypted bytes are
	// kept in a folder and served again, from one start to the next, while they still decrypt to the file;
	// else the file is encrypted afresh and kept. So the list stays the same and the client downloads again
	// only what changed.
	public class Cdn
	{
		const string CdnKey = "CDN_ENCRYPT_KEY_PLACEHOLDER_0000";	// Util.CDN_ENCRYPT_KEY
		const string ListName = "dllist/dllist.zip";				// ConstData.CacheListPath

		class Served { public DateTime time; public long length; public byte[] bytes; }

		readonly string root, keep;
		readonly Dictionary<string, Served> files = new Dictionary<string, Served>();
		string listText;
		byte[] listZip;

		// root: the files served; keep: the folder where the encrypted bytes are kept across starts.
		public Cdn(string root, string keep) { this.root = root; this.keep = keep; }

		public static bool Encrypted(string path) { return !path.StartsWith("AssetBundlesAnd/", StringComparison.Ordinal); }

		// game_resources/<path>: the file as listed, or null when there is none.
		public byte[] File(string path)
		{
			path = Uri.UnescapeDataString(path);
			if (path.Split('/').Contains("..")) return null;
			lock (files) return Get(path);
		}

		// file_loader.php?fnum=N&fname0=…&fsign0=…: for each name a 4-byte big-endian length and the data,
		// or the length -2 when fsign (lowercase hex MD5 of the client's copy) matches, -1 when there is no such file.
		public byte[] Loader(NameValueCollection query)
		{
			MemoryStream o = new MemoryStream();
			int.TryParse(query["fnum"], out int n);
			for (int i = 0; i < n; i++)
			{
				string name = query["fname" + i] ?? "";
				byte[] data = name == ListName ? List() : File(name);
				int length = data == null ? -1 : Utils.Md5.Compute(data) == query["fsign" + i] ? -2 : data.Length;
				o.Write(new[] { (byte)(length >> 24), (byte)(length >> 16), (byte)(length >> 8), (byte)length }, 0, 4);
				if (length > 0) o.Write(data, 0, length);
			}
			return o.ToArray();
		}

		// The list (README "Download list"), remade when a file was added, changed or removed.
		public byte[] List()
		{
			lock (files)
			{
				StringBuilder text = new StringBuilder();
				if (Directory.Exists(root))
				{
					List<string> paths = Directory.GetFiles(root, "*", SearchOption.AllDirectories)
						.Select(f => Path.GetRelativePath(root, f).Replace('\\', '/')).ToList();
					paths.Sort(StringComparer.Ordinal);
					foreach (string path in paths)
					{
						byte[] data = Get(path);
						if (data != null) text.Append(path).Append('\t').Append(data.Length).Append('\t')
							.Append(Norterix.YT.Security.FNV1.Compute(data).ToString("x8")).Append('\n');
					}
				}
				if (listText != text.ToString())
				{
					listText = text.ToString();
					listZip = StoredZip("dllist.txt", Encoding.UTF8.GetBytes(listText));
				}
				return listZip;
			}
		}

		// The bytes as served, encrypted again only when the file changed on disk.
		byte[] Get(string path)
		{
			string full = Path.Combine(root, path);
			if (!System.IO.File.Exists(full))
			{
				files.Remove(path);
				return null;
			}
			FileInfo info = new FileInfo(full);
			if (!files.TryGetValue(path, out Served s) || s.time != info.LastWriteTimeUtc || s.length != info.Length)
			{
				byte[] data = System.IO.File.ReadAllBytes(full);
				if (data.Length > 0 && Encrypted(path)) data = Encrypt(path, data);
				files[path] = s = new Served { time = info.LastWriteTimeUtc, length = info.Length, bytes = data };
			}
			return s.bytes;
		}

		// The file encrypted as kept from before, when that decrypts to it; else encrypted afresh and kept.
		byte[] Encrypt(string path, byte[] data)
		{
			string kept = Path.Combine(keep, path);
			if (System.IO.File.Exists(kept))
			{
				byte[] old = System.IO.File.ReadAllBytes(kept);
				// Decrypt works in place, so on a copy
				if (VelteRo.Util.Decrypt((byte[])old.Clone(), CdnKey, VelteRo.Util.CipherType.XorCBC)?.SequenceEqual(data) == true) return old;
			}
			byte[] encrypted = VelteRo.Util.Encrypt(data, CdnKey, VelteRo.Util.CipherType.XorCBC);
			Directory.CreateDirectory(Path.GetDirectoryName(kept));
			System.IO.File.WriteAllBytes(kept, encrypted);
			return encrypted;
		}

		// A zip of one stored entry (no compression, fixed time), so the same list gives the same bytes.
		static byte[] StoredZip(string name, byte[] data)
		{
			byte[] n = Encoding.UTF8.GetBytes(name);
			uint crc = Utils.Crc32.Compute(data);
			MemoryStream m = new MemoryStream();
			BinaryWriter w = new BinaryWriter(m);
			// local header: signature, version 20, flags, method 0 (stored), time, date, crc, sizes, name length, extra length
			w.Write(0x04034b50u); w.Write((ushort)20); w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)0x21);
			w.Write(crc); w.Write(data.Length); w.Write(data.Length); w.Write((ushort)n.Length); w.Write((ushort)0);
			w.Write(n); w.Write(data);
			long central = m.Position;
			// central directory header for the one entry, at offset 0
			w.Write(0x02014b50u); w.Write((ushort)20); w.Write((ushort)20); w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)0x21);
			w.Write(crc); w.Write(data.Length); w.Write(data.Length); w.Write((ushort)n.Length); w.Write((ushort)0); w.Write((ushort)0);
			w.Write((ushort)0); w.Write((ushort)0); w.Write(0u); w.Write(0u); w.Write(n);
			long end = m.Position;
			// end of central directory
			w.Write(0x06054b50u); w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)1); w.Write((ushort)1);
			w.Write((uint)(end - central)); w.Write((uint)central); w.Write((ushort)0);
			w.Flush();
			return m.ToArray();
		}
	}
}
