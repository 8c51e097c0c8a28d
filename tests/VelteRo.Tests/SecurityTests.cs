/*
 * The XorCBC and AES ciphers are checked by round trips, by a key that differs from the right one
 * only in the case of its last letter, by a tampered byte and by too-short input. The hash results
 * are compared with fixed values. The value holder types are checked with the Holds helper at both
 * ends of their ranges.
 */
using System;
using System.Linq;
using System.Text;
using Norterix.YT.Obfuscation;
using Norterix.YT.Security;
using Xunit;

namespace VelteRo.Tests
{
	public class SecurityTests
	{
		static readonly byte[] Key = Encoding.ASCII.GetBytes ("0123456789abcdef");
		/// <summary>
		/// Only the final character's case differs from Key.
		/// </summary>
		static readonly byte[] OtherKey = Encoding.ASCII.GetBytes ("0123456789abcdeF");
		static readonly byte[] Plain = Encoding.UTF8.GetBytes ("三つのブロックにまたがる平文 plain text");

		[Fact]
		public void XorCBCRoundTripsAndRejectsWrongKeyTamperingAndShortInput()
		{
			byte[] enc = XorCBC.Encrypt (Plain, Key);
			Assert.NotEqual (enc, XorCBC.Encrypt (Plain, Key)); // a fresh random IV each time
			// Decrypt works in place on its input, so each call gets its own copy.
			Assert.Equal (Plain, XorCBC.Decrypt ((byte[])enc.Clone (), Key));
			Assert.Null (XorCBC.Decrypt ((byte[])enc.Clone (), OtherKey));
			byte[] tampered = (byte[])enc.Clone ();
			// Flipping a single bit must make Decrypt return null rather than altered text.
			tampered [20] ^= 1;
			Assert.Null (XorCBC.Decrypt (tampered, Key));
			// A 27-byte input, one byte short of 16 + 12, throws an exception instead of returning
			// null.
			Assert.ThrowsAny<ArgumentException> (() => XorCBC.Decrypt (new byte[16 + 12 - 1], Key));
		}

		[Fact]
		public void AESRoundTripsAndNeverYieldsThePlainTextForAWrongKey()
		{
			byte[] enc = AES.Encrypt (Plain, Key);
			Assert.Equal (Plain, AES.Decrypt (enc, Key));
			// A wrong key usually fails the padding check (null); otherwise it gives other bytes.
			byte[] wrong = AES.Decrypt (enc, OtherKey);
			Assert.True (wrong == null || !wrong.SequenceEqual (Plain));
			// Five bytes are caught inside and give null, but an empty array throws an
			// ArgumentException.
			Assert.Null (AES.Decrypt (new byte[5], Key)); // shorter than the IV block: caught inside
			Assert.ThrowsAny<ArgumentException> (() => AES.Decrypt (new byte[0], Key));
		}

		[Fact]
		public void HashesMatchTheirPublishedValues()
		{
			Assert.Equal (0x31f0b262u, FNV1.Compute (Encoding.ASCII.GetBytes ("foobar")));
			// This overload hashes only the single byte at offset 1, the "a" in "xax".
			Assert.Equal (0x050c5d7eu, FNV1.Compute (Encoding.ASCII.GetBytes ("xax"), 1, 1));
			Assert.Equal ("900150983cd24fb0d6963f7d28e17f72", Utils.Md5.Compute (Encoding.ASCII.GetBytes ("abc")));
		}

		/// <summary>
		/// Each value is read twice after it is set, so a read that changed the held state would
		/// fail on the second comparison.
		/// </summary>
		static void Holds<T> (Func<T> get, Action<T> set, params T[] values)
		{
			foreach (T v in values) {
				set (v);
				Assert.Equal (v, get ());
				Assert.Equal (v, get ());
			}
		}

		[Fact]
		public void ObfuscatedHoldersKeepTheirWholeRange()
		{
			// Every type is checked at its minimum and maximum value, and each string type with
			// the empty string.
			SOSbyte a = new SOSbyte (1); Holds (() => a.Value, v => a.Value = v, sbyte.MaxValue, sbyte.MinValue);
			SOShort b = new SOShort (1); Holds (() => b.Value, v => b.Value = v, short.MaxValue, short.MinValue);
			SOInt c = new SOInt (1); Holds (() => c.Value, v => c.Value = v, int.MaxValue, int.MinValue);
			SOLong d = new SOLong (1); Holds (() => d.Value, v => d.Value = v, long.MaxValue, long.MinValue);
			SOString e = new SOString ("x"); Holds (() => e.Value, v => e.Value = v, "こんにちは。", "");
			DOSbyte f = new DOSbyte (1); Holds (() => f.Value, v => f.Value = v, sbyte.MaxValue, sbyte.MinValue);
			DOShort g = new DOShort (1); Holds (() => g.Value, v => g.Value = v, short.MaxValue, short.MinValue);
			DOInt h = new DOInt (1); Holds (() => h.Value, v => h.Value = v, int.MaxValue, int.MinValue);
			DOLong i = new DOLong (1); Holds (() => i.Value, v => i.Value = v, long.MaxValue, long.MinValue);
			DOString j = new DOString ("x"); Holds (() => j.Value, v => j.Value = v, "こんにちは。", "");
		}
	}
}
