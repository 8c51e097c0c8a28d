/*
 * Keeps sbyte, short, int, long and string values XORed with a 64-bit mask. Each instance takes
 * its mask from Mask.Next when it is created and keeps it for its lifetime. Unlike the DO classes,
 * a get does not change the stored bits. value_ changes only when a new value is set, and the same
 * value always gives the same bits within one instance.
 */
using System.Text;

namespace Norterix.YT.Obfuscation
{
	/// <summary>
	/// sbyte の静的難読化.値を生成時に決めたマスクとXORして保持する.
	/// </summary>
	public class SOSbyte
	{
		/// <summary>
		/// A field initializer runs before the constructor body, so the mask exists before the
		/// constructor's Value assignment uses it.
		/// </summary>
		private readonly ulong mask_ = Mask.Next();
		private ulong value_;

		/// <summary>コンストラクタ.</summary>
		/// <param name="value">初期値.</param>
		public SOSbyte( sbyte value )
		{
			Value = value;
		}

		/// <summary>値.</summary>
		public sbyte Value {
			// The cast keeps the low 8 bits, so a negative value that was sign-extended when
			// stored reads back unchanged.
			get { return (sbyte)( value_ ^ mask_ ); }
			set { value_ = (ulong)value ^ mask_; }
		}
	}

	/// <summary>
	/// short の静的難読化.値を生成時に決めたマスクとXORして保持する.
	/// </summary>
	public class SOShort
	{
		private readonly ulong mask_ = Mask.Next();
		private ulong value_;

		/// <summary>コンストラクタ.</summary>
		/// <param name="value">初期値.</param>
		public SOShort( short value )
		{
			Value = value;
		}

		/// <summary>値.</summary>
		public short Value {
			get { return (short)( value_ ^ mask_ ); }
			set { value_ = (ulong)value ^ mask_; }
		}
	}

	/// <summary>
	/// int の静的難読化.値を生成時に決めたマスクとXORして保持する.
	/// </summary>
	public class SOInt
	{
		private readonly ulong mask_ = Mask.Next();
		private ulong value_;

		/// <summary>コンストラクタ.</summary>
		/// <param name="value">初期値.</param>
		public SOInt( int value )
		{
			Value = value;
		}

		/// <summary>値.</summary>
		public int Value {
			get { return (int)( value_ ^ mask_ ); }
			set { value_ = (ulong)value ^ mask_; }
		}
	}

	/// <summary>
	/// long の静的難読化.値を生成時に決めたマスクとXORして保持する.
	/// </summary>
	public class SOLong
	{
		private readonly ulong mask_ = Mask.Next();
		private ulong value_;

		/// <summary>コンストラクタ.</summary>
		/// <param name="value">初期値.</param>
		public SOLong( long value )
		{
			Value = value;
		}

		/// <summary>値.</summary>
		public long Value {
			get { return (long)( value_ ^ mask_ ); }
			set { value_ = (ulong)value ^ mask_; }
		}
	}

	/// <summary>
	/// 文字列の静的難読化.UTF-8 のバイト列を生成時に決めたマスクとXORして保持する.
	/// </summary>
	public class SOString
	{
		private readonly ulong mask_ = Mask.Next();
		private byte[] value_;

		/// <summary>コンストラクタ.</summary>
		/// <param name="value">初期値.</param>
		public SOString( string value )
		{
			Value = value;
		}

		/// <summary>値.</summary>
		public string Value {
			// Decoding uses the same fixed mask_ as encoding, so no state changes on a read.
			get { return Encoding.UTF8.GetString( Mask.Xor( value_, mask_ ) ); }
			// Mask.Xor returns a new array, so value_ shares no bytes with the caller; a null
			// value throws in GetBytes.
			set { value_ = Mask.Xor( Encoding.UTF8.GetBytes( value ), mask_ ); }
		}
	}
}
