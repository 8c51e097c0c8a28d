/*
 * Static helpers that read, write, size and delete files. Every path given is relative and is
 * appended to a root that Init sets to the app's temporary cache directory plus a slash, so call
 * Init before any other method. Failures are swallowed inside the methods: reads return null or
 * -1, saves return false, and removals do nothing.
 */
using System;
using System.IO;
using UnityEngine;

namespace Utils
{
	public class File
	{
		public static void Init ()
		{
			rootPath = Application.temporaryCachePath + "/";
			Debug.Log ("File.rootPath = " + rootPath);
		}

		public static int GetSize (string path)
		{
			string fullPath = GetRootPath () + path;

			// -1 is returned for any failure, such as a missing file.
			int size = -1;
			FileInfo fileInfo = null;
			try {
				fileInfo = new FileInfo (fullPath);
				fileInfo.Refresh ();

				size = (int)fileInfo.Length;
			} catch (Exception) {
			}

			return size;
		}

		//--------------------------------------------------------------------------

		/// <summary>
		/// 読み込み
		/// </summary>
		/// <param name="path">Path.</param>
		public static byte[] Load (string path)
		{
			string fullPath = GetRootPath () + path;

			byte[] bytes = null;
			try {
				using (FileStream fileStream = new FileStream (fullPath, FileMode.Open, FileAccess.Read)) {
					using (MemoryStream memoryStream = new MemoryStream ()) {
						// Reads in 4 KB chunks into a growing memory buffer until Read returns 0,
						// so the file's size does not need to be known first.
						const int bufferSize = 4096;

						byte[] buffer = new byte[bufferSize];

						int read = -1;

						while (true) {
							read = fileStream.Read (buffer, 0, buffer.Length);
							if (read <= 0) {
								break;
							}
							memoryStream.Write (buffer, 0, read);
						}

						bytes = memoryStream.ToArray ();
					}
				}
			} catch (Exception) {
			}
			// Null when opening or reading failed; an empty file gives an empty array.
			return bytes;
		}

		/// <summary>
		/// Fills the caller's buffer with a single Read call, returning the byte count (at most
		/// data.Length) or -1 on failure.
		/// </summary>
		public static int Load (byte[] data, string path)
		{
			string fullPath = GetRootPath () + path;

			int size = -1;
			try {
				using (FileStream fileStream = new FileStream (fullPath, FileMode.Open, FileAccess.Read)) {
					size = fileStream.Read (data, 0, data.Length);
				}
			} catch (Exception) {
			}

			return size;
		}
		//--------------------------------------------------------------------------

		/// <summary>
		/// 書き込み
		/// </summary>
		/// <param name="path">保存先のパス</param>
		/// <param name="data">保存するデータ</param>
		/// <param name="overwrite">上書きするか</param>
		public static bool Save (string path, byte[] data, bool overwrite = false)
		{
			return Save (path, data, 0, data.Length, overwrite);
		}

		public static bool Save (string path, byte[] data, int offset, int count, bool overwrite = false)
		{
			string fullPath = GetRootPath () + path;

			//ディレクトリが無い場合は生成
			int slash = -1;
			slash = fullPath.LastIndexOf ('/');
			if (0 <= slash) {
				string dir = fullPath.Substring (0, slash);
				if (!Directory.Exists (dir)) {
					Directory.CreateDirectory (dir);
				}
			}

			bool isSuccess = false;
			try {
				// Without overwrite, CreateNew throws if the file exists, so Save returns false
				// and the file is left as it was.
				using (FileStream fileStream = new FileStream (fullPath, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write)) {
					fileStream.Write (data, offset, count);
					fileStream.Close ();
					isSuccess = true;
				}
			} catch (Exception) {
			}

			return isSuccess;
		}
		//--------------------------------------------------------------------------
		public static void Remove (string path)
		{
			try {
				string fullPath = GetRootPath () + path;
				System.IO.File.Delete (fullPath);
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Deletes the directory together with everything inside it; errors, including a missing
		/// directory, are ignored.
		/// </summary>
		public static void RemoveDirectly (string path)
		{
			try {
				DirectoryInfo directoryInfo = new DirectoryInfo (GetRootPath () + path);
				directoryInfo.Delete (true);
			} catch (Exception) {
			}
		}
		//--------------------------------------------------------------------------
		public static string GetRootPath ()
		{
			return rootPath;
		}
		//--------------------------------------------------------------------------
		private static string rootPath = string.Empty;
	}
}
