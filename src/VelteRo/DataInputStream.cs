using System;

namespace VelteRo
{
	/// <summary>
	/// データを読み込む為のクラス
	/// </summary>
	public class DataInputStream
	{
		/// <summary>
		/// バイトオーダー
		/// </summary>
		public enum Endian
		{
			LITTLE,	// リトルエンディアン
			BIG,	// ビッグエンディアン
		}
		/// <summary>
		/// バイトオーダー
		/// </summary>
		private Endian endian;
		/// <summary>
		/// 読み込むデータ
		/// </summary>
		private byte[] data;
		/// <summary>
		/// The offest.
		/// </summary>
		public int offest{ get; private set; }
		/// <summary>
		/// データの長さ
		/// </summary>
		public int Length{ get { return this.data.Length; } }

		/// <summary>
		/// 読み込みデータを設定
		/// </summary>
		/// <param name="_data">_data.</param>
		/// <param name="_endian">_endian.</param>
		public DataInputStream(byte[] _data, Endian _endian = Endian.BIG)
		{
			this.endian = _endian;
			this.data = _data;
			this.offest = 0;
		}

		/// <summary>
		/// 8bit読んでくる
		/// </summary>
		/// <returns>The int8.</returns>
		public byte ReadInt8()
		{
			try {
				 byte ret = this.data[this.offest];
				 this.offest++;
				 return ret;
			}
			catch (Exception e)
			{
				Util.Err(string.Empty + this.offest + " / " + this.Length);
				throw e;
			}
		}

		/// <summary>
		/// 16bit読んでくる
		/// </summary>
		/// <returns>The int16.</returns>
		public Int16 ReadInt16()
		{
			try {
				Int16 ret;
				if (this.endian == Endian.BIG)
				{
					ret = (Int16)(((this.data[this.offest] & 0xff) << 8) | (this.data[this.offest+1] & 0xff));
				}
				else
				{
					ret = (Int16)(((this.data[this.offest+1] & 0xff) << 8) | (this.data[this.offest] & 0xff));
				}
				this.offest += 2;
				return ret;
			}
			catch (Exception e)
			{
				Util.Err(string.Empty + this.offest + " / " + this.Length);
				throw e;
			}
		}

		/// <summary>
		/// 32bit読んでくる
		/// </summary>
		/// <returns>The int32.</returns>
		public Int32 ReadInt32()
		{
			try {
				Int32 ret;
				if (this.endian == Endian.BIG) {
					ret = ((this.data[this.offest] & 0xff) << 24)
						| ((this.data[this.offest+1] & 0xff) << 16)
							| ((this.data[this.offest+2] & 0xff) << 8)
							| (this.data[this.offest+3] & 0xff);
				} else {
					ret = ((this.data[this.offest+3] & 0xff) << 24)
							| ((this.data[this.offest+2] & 0xff) << 16)
							| ((this.data[this.offest+1] & 0xff) << 8)
							| (this.data[this.offest] & 0xff);
				}
				this.offest += 4;
				return ret;
			}
			catch (Exception e)
			{
				Util.Err(string.Empty + this.offest + " / " + this.Length);
				throw e;
			}
		}

		/// <summary>
		/// 指定したバッファにデータを読んでくる
		/// </summary>
		/// <param name="dst">Dst.</param>
		public void Read(byte[] dst)
		{
			if (dst == null) {
				return;
			}
			try {
				// Throws if fewer than dst.Length bytes remain. The offset advances only after a
				// full copy succeeds.
				Array.Copy(this.data, this.offest, dst, 0, dst.Length);
				this.offest += dst.Length;
			}
			catch (Exception e)
			{
				Util.Err(string.Empty + this.offest + " / " + dst.Length + " / " + this.Length);
				throw e;
			}
		}

		/// <summary>
		/// 指定したバッファの指定した箇所にデータを読んでくる
		/// </summary>
		/// <param name="dst">Dst.</param>
		/// <param name="dst_offset">Dst offset.</param>
		/// <param name="length">Length.</param>
		public void Read(byte[] dst, int dst_offset, int length)
		{
			if (dst == null) {
				return;
			}
			try {
				Array.Copy(this.data, this.offest, dst, dst_offset, length);
				this.offest += length;
			}
			catch (Exception e)
			{
				Util.Err(string.Empty + this.offest + " / " + length + " / " + this.Length);
				throw e;
			}
		}

		/// <summary>
		/// 指定した要素数の配列として返す
		/// </summary>
		/// <returns>The new buffer.</returns>
		/// <param name="length">Length.</param>
		public byte[] ReadNewBuffer(int length)
		{
			byte[] ret = new byte[length];
			try {
				this.Read(ret);
			}catch (Exception e) {
				throw e;
			}
			return ret;
		}


		/// <summary>
		/// UTF8として読んでくる
		/// </summary>
		/// <returns>The string UTF8.</returns>
		/// <param name="length">Length.</param>
		public string ReadStringUTF8(int length)
		{
			byte[] buf = new byte[length];
			try {
				this.Read(buf);
			}catch (Exception e) {
				throw e;
			}
			return Util.BytesToUTF8(buf);
		}

		/// <summary>
		/// SHIFT_JISとして読んでくる
		/// </summary>
		/// <returns>The string SJIS.</returns>
		/// <param name="length">Length.</param>
		public string ReadStringSJIS(int length)
		{
			byte[] buf = new byte[length];
			try {
				this.Read(buf);
			}catch (Exception e) {
				throw e;
			}
			return Util.BytesToSJIS(buf);
		}

		/// <summary>
		/// The seek.
		/// </summary>
		/// <param name="_offest">読み込み箇所</param>
		/// <param name="loc">Location.</param>
		public void Seek(int _offest, System.IO.SeekOrigin loc)
		{
			if (loc == System.IO.SeekOrigin.Begin)
			{
				this.offest = 0;
			}
			else if (loc == System.IO.SeekOrigin.End)
			{
				this.offest = this.Length;
			}
			// Current keeps the offset. The result is not range-checked, so it can go past the end
			// or negative, and later reads then fail.
			this.offest += _offest;
		}

		/// <summary>
		/// 指定したサイズだけスキップする
		/// </summary>
		/// <param name="size">Size.</param>
		public void Skip(int size)
		{
			this.Seek(size, System.IO.SeekOrigin.Current);
		}
	}
}
