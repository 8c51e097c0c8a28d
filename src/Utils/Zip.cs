/*
 * Unpacks a ZIP archive held in memory into a dictionary that maps each entry name to its bytes.
 * Load walks the buffer from the start and reads little-endian record signatures. Local file
 * headers are parsed and their data is copied (stored) or inflated through InflateWithZlib and
 * checked against the CRC. Central directory, end-of-directory and data-descriptor records are
 * skipped by their sizes, and unknown bytes are stepped over one at a time. Any truncated or
 * inconsistent record logs a message and returns false. Entries added before that point stay in
 * the dictionary.
 */
using System;
using UnityEngine;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Ionic.Zlib;

namespace Utils
{
	public class Zip
	{
		//--------------------------------------------------------------------------
		public Zip ()
		{
		}
		//--------------------------------------------------------------------------
		private const uint Pk0304 = 0x04034b50;
		/// <summary>
		/// Signatures of the ZIP central directory header, the end of central directory record and
		/// the data descriptor, compared against 32-bit little-endian reads.
		/// </summary>
		private const uint Pk0102 = 0x02014b50;
		private const uint Pk0506 = 0x06054b50;
		private const uint Pk0708 = 0x08074b50;
		//--------------------------------------------------------------------------
		public static bool InflateWithZlib (ref byte[] dst, int uncompressedSize, byte[] src, int srcofs, int compressedSize)
		{
			// The compressed bytes are written into a raw-deflate DeflateStream in decompress
			// mode, which writes the inflated output to dstStream. The size of the result comes
			// from the data, not from uncompressedSize.
			bool isSuccess = false;

			// Raw deflate
			using (MemoryStream srcStream = new MemoryStream (src, srcofs, compressedSize)) {
				using (MemoryStream dstStream = new MemoryStream ()) {
					DeflateStream decompressor = new DeflateStream (dstStream, CompressionMode.Decompress);
					decompressor.Write (src, srcofs, compressedSize);
					decompressor.Close ();
					dst = dstStream.ToArray ();
					isSuccess = true;
				}
			}

			return isSuccess;
		}
		//--------------------------------------------------------------------------
		public static bool Load (Dictionary<string, byte[]> files, byte[] data, Encoding encoding)
		{
			uint signature;

			int curr = 0;
			// Keeps scanning while more than four bytes remain; reaching the end without an error
			// counts as success.
			while ((curr + 4) < data.Length) {
				signature = ((uint)data [curr + 3] << 24) | ((uint)data [curr + 2] << 16) | ((uint)data [curr + 1] << 8) | ((uint)data [curr + 0] << 0);
				if (Pk0304 == signature) {
					int FlagBit;
					int method;
					uint crc32;
					int compressedSize;
					int uncompressedSize;
					int fileNameLength;
					int extraFieldLength;
					string fileName;

					// 30 is the fixed local header size read below: 4+2+2+2+2+2+4+4+4+2+2 bytes.
					if (data.Length - curr < 30) {
						Debug.Log ("local header truncated. offset = " + curr);
						return false;
					}

					curr += 4;
					curr += 2;
					// Two bytes are combined low byte first; for example, bytes 0x10 0x00 give 16.
					FlagBit = (((data [curr + 1] << 8) & 0x0000FF00) | ((data [curr + 0] << 0) & 0x000000FF));
					curr += 2;
					method = (((data [curr + 1] << 8) & 0x0000FF00) | ((data [curr + 0] << 0) & 0x000000FF));
					curr += 2;
					curr += 2;
					curr += 2;
					crc32 = (((uint)data [curr + 3] << 24) | ((uint)data [curr + 2] << 16) | ((uint)data [curr + 1] << 8) | ((uint)data [curr + 0] << 0));
					curr += 4;
					compressedSize = ((data [curr + 3] << 24) | (data [curr + 2] << 16) | (data [curr + 1] << 8) | (data [curr + 0] << 0));
					curr += 4;
					uncompressedSize = ((data [curr + 3] << 24) | (data [curr + 2] << 16) | (data [curr + 1] << 8) | (data [curr + 0] << 0));
					curr += 4;
					fileNameLength = (((data [curr + 1] << 8) & 0x0000FF00) | ((data [curr + 0] << 0) & 0x000000FF));
					curr += 2;
					extraFieldLength = (((data [curr + 1] << 8) & 0x0000FF00) | ((data [curr + 0] << 0) & 0x000000FF));
					curr += 2;
					if (data.Length - curr < fileNameLength + extraFieldLength) {
						Debug.Log ("local header truncated. offset = " + curr);
						return false;
					}
					fileName = encoding.GetString (data, curr, fileNameLength);
					curr += fileNameLength;
					curr += extraFieldLength;

					if (((FlagBit >> 3) & 1) != 0) //data descriptor is present
					{
						// Searches forward from the entry's data for a descriptor signature with
						// 16 bytes available and takes its CRC and sizes. If none is found, the
						// header's values are kept.
						for (int i = curr; (i + 16) <= data.Length; ++i) {
							signature = ((uint)data [i + 3] << 24) | ((uint)data [i + 2] << 16) | ((uint)data [i + 1] << 8) | ((uint)data [i + 0] << 0);
							if (Pk0708 == signature) {
								i += 4;
								crc32 = (((uint)data [i + 3] << 24) | ((uint)data [i + 2] << 16) | ((uint)data [i + 1] << 8) | ((uint)data [i + 0] << 0));
								i += 4;
								compressedSize = ((data [i + 3] << 24) | (data [i + 2] << 16) | (data [i + 1] << 8) | (data [i + 0] << 0));
								i += 4;
								uncompressedSize = ((data [i + 3] << 24) | (data [i + 2] << 16) | (data [i + 1] << 8) | (data [i + 0] << 0));
								i += 4;
								break;
							}
						}
					}

					// Negative sizes can come from 32-bit reads with the top bit set; they are
					// rejected together with data that would run past the buffer.
					if (compressedSize < 0 || data.Length - curr < compressedSize || uncompressedSize < 0) {
						Debug.Log ("invalid entry size. name = " + fileName);
						return false;
					}

					// Zero-size entries, such as directories, add nothing and leave curr in place.
					if (0 < compressedSize) {
						// When a name appears twice, the first entry is kept; a later one is
						// skipped but its data is still stepped over.
						if (!files.ContainsKey (fileName)) {
							byte[] src = null;

							// Method 0 is stored data, copied as is; it must have equal sizes and
							// gets no CRC check. Any other method is treated as deflate.
							if (method == 0) {
								if (uncompressedSize != compressedSize) {
									Debug.Log ("invalid stored size. name = " + fileName);
									return false;
								}
								src = new byte[uncompressedSize];
								System.Array.Copy (data, curr, src, 0, compressedSize);
								files.Add (fileName, src);
							} else if (InflateWithZlib (ref src, uncompressedSize, data, curr, compressedSize)) {
								// The CRC is computed over the inflated bytes and compared with
								// the header's value, or with the descriptor's value if one was
								// found.
								uint calCrc32 = Crc32.Compute (src);
								if (crc32 != calCrc32) {
									Debug.Log ("crc error. name = " + fileName + ", dataCrc = " + crc32 + ", calCrc = " + calCrc32);
									return false;
								} else {
									files.Add (fileName, src);
								}
							} else {
								Debug.Log ("InflateWithZlib error. name = " + fileName);
								return false;
							}
						}

						curr += compressedSize;
					}
				}
				else if (Pk0102 == signature)
				{
					int filenameLength;
					int extraFieldLength;
					int fileCommentLength;

					// 46 is the fixed central directory header size, matching the fields stepped
					// over below before the three variable-length parts.
					if (data.Length - curr < 46) {
						Debug.Log ("central directory header truncated. offset = " + curr);
						return false;
					}

					curr += 4;
					curr += 2;
					curr += 2;
					curr += 2;
					curr += 2;
					curr += 2;
					curr += 2;
					curr += 4;
					curr += 4;
					curr += 4;
					filenameLength = (((data [curr + 1] << 8) & 0x0000FF00) | ((data [curr + 0] << 0) & 0x000000FF));
					curr += 2;
					extraFieldLength = (((data [curr + 1] << 8) & 0x0000FF00) | ((data [curr + 0] << 0) & 0x000000FF));
					curr += 2;
					fileCommentLength = (((data [curr + 1] << 8) & 0x0000FF00) | ((data [curr + 0] << 0) & 0x000000FF));
					curr += 2;
					curr += 2;
					curr += 2;
					curr += 4;
					curr += 4;
					curr += filenameLength;
					curr += extraFieldLength;
					curr += fileCommentLength;
				}
				else if (Pk0506 == signature)
				{
					int commentLength;

					// 22 is the fixed end-of-central-directory size: 4+2+2+2+2+4+4+2 bytes,
					// followed by the comment.
					if (data.Length - curr < 22) {
						Debug.Log ("end of central directory truncated. offset = " + curr);
						return false;
					}

					curr += 4;
					curr += 2;
					curr += 2;
					curr += 2;
					curr += 2;
					curr += 4;
					curr += 4;
					commentLength = (((data [curr + 1] << 8) & 0x0000FF00) | ((data [curr + 0] << 0) & 0x000000FF));
					curr += 2;
					curr += commentLength;
				}
				else if (Pk0708 == signature)
				{
					// Signature, CRC and two sizes: 16 bytes in total, with no bounds check here.
					curr += 4;
					curr += 4;
					curr += 4;
					curr += 4;
				}
				else
				{
					// Bytes that do not match a known signature are skipped one at a time until a
					// signature is found.
					++curr;
				}
			}

			return true;
		}
	}
}
