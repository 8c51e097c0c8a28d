// Stand-in of the USEncoder plug-in: Shift-JIS is handed on to .NET's code page 932.
using System.Text;

namespace USEncoder
{
	public static class ToEncoding
	{
		static ToEncoding() { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); }
		public static string ToUnicode(byte[] bytes) { return Encoding.GetEncoding(932).GetString(bytes); }
	}
}
