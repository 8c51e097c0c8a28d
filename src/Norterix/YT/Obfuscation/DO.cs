/*
 * Holds sbyte, short, int, long and string values only in masked form. Each class stores its value
 * XORed with a 64-bit mask from Mask.Next, and both get and set draw a new mask, so the stored
 * bits change on every access. A getter decodes with the current mask and then stores the same
 * value again through its setter. Strings are kept as UTF-8 bytes, masked by Mask.Xor.
 */
using System.Text;

namespace Norterix.YT.Obfuscation
{
	/// <summary>
	/// sbyte の動的難読化.値をマスクとXORして保持し,読み書きのたびにマスクを替える.
	/// </summary>
	public class DOSbyte
	{
		private ulong mask_;
		private ulong value_;

		/// <summary>コンストラクタ.</summary>
		/// <param name="value">初期値.</param>
		public DOSbyte( sbyte value )
		{
			Value = value;
		}

		/// <summary>値.読むたびに新しいマスクで保持し直す.</summary>
		public sbyte Value {
			get {
				// The cast keeps only the low bits, so the sign extension from (ulong) does no
				// harm: -1 is stored as all ones XOR the mask and reads back as -1.
				sbyte value = (sbyte)( value_ ^ mask_ );
				// Storing again through the setter replaces both mask_ and value_, so the bits
				// change although the value read stays the same.
				Value = value;
				return value;
			}
			set {
				// The mask must be replaced before value_ is computed, because value_ is decoded
				// with whatever mask_ holds.
				mask_ = Mask.Next();
				value_ = (ulong)value ^ mask_;
			}
		}
	}

	/// <summary>
	/// short の動的難読化.値をマスクとXORして保持し,読み書きのたびにマスクを替える.
	/// </summary>
	public class DOShort
	{
		private ulong mask_;
		private ulong value_;

		/// <summary>コンストラクタ.</summary>
		/// <param name="value">初期値.</param>
		public DOShort( short value )
		{
			Value = value;
		}

		/// <summary>値.読むたびに新しいマスクで保持し直す.</summary>
		public short Value {
			get {
				short value = (short)( value_ ^ mask_ );
				Value = value;
				return value;
			}
			set {
				mask_ = Mask.Next();
				value_ = (ulong)value ^ mask_;
			}
		}
	}

	/// <summary>
	/// int の動的難読化.値をマスクとXORして保持し,読み書きのたびにマスクを替える.
	/// </summary>
	public class DOInt
	{
		private ulong mask_;
		private ulong value_;

		/// <summary>コンストラクタ.</summary>
		/// <param name="value">初期値.</param>
		public DOInt( int value )
		{
			Value = value;
		}

		/// <summary>値.読むたびに新しいマスクで保持し直す.</summary>
		public int Value {
			get {
				int value = (int)( value_ ^ mask_ );
				Value = value;
				return value;
			}
			set {
				mask_ = Mask.Next();
				value_ = (ulong)value ^ mask_;
			}
		}
	}

	/// <summary>
	/// long の動的難読化.値をマスクとXORして保持し,読み書きのたびにマスクを替える.
	/// </summary>
	public class DOLong
	{
		private ulong mask_;
		private ulong value_;

		/// <summary>コンストラクタ.</summary>
		/// <param name="value">初期値.</param>
		public DOLong( long value )
		{
			Value = value;
		}

		/// <summary>値.読むたびに新しいマスクで保持し直す.</summary>
		public long Value {
			get {
				long value = (long)( value_ ^ mask_ );
				Value = value;
				return value;
			}
			set {
				mask_ = Mask.Next();
				value_ = (ulong)value ^ mask_;
			}
		}
	}

	/// <summary>
	/// 文字列の動的難読化.UTF-8 のバイト列をマスクとXORして保持し,読み書きのたびにマスクを替える.
	/// </summary>
	public class DOString
	{
		private ulong mask_;
		private byte[] value_;

		/// <summary>コンストラクタ.</summary>
		/// <param name="value">初期値.</param>
		public DOString( string value )
		{
			Value = value;
		}

		/// <summary>値.読むたびに新しいマスクで保持し直す.</summary>
		public string Value {
			get {
				// Decodes with the current mask before the setter below replaces it.
				string value = Encoding.UTF8.GetString( Mask.Xor( value_, mask_ ) );
				Value = value;
				return value;
			}
			set {
				mask_ = Mask.Next();
				// A null value throws in GetBytes; an empty string is stored as an empty array.
				value_ = Mask.Xor( Encoding.UTF8.GetBytes( value ), mask_ );
			}
		}
	}
}
