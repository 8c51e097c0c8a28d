using System.Security.Cryptography;
using System.Text;

namespace Utils
{
	/// <summary>
	/// MD5 digests written as text, as the file server compares them.
	/// </summary>
	public class Md5
	{
		private Md5 ()
		{
		}

		/// <summary>
		/// Returns the MD5 of src as 32 lowercase hex digits.
		/// </summary>
		public static string Compute (byte[] src)
		{
			byte[] hash;
			using (MD5 md5 = MD5.Create ()) {
				hash = md5.ComputeHash (src);
			}
			StringBuilder sb = new StringBuilder (hash.Length * 2);
			for (int i = 0; i < hash.Length; ++i) {
				sb.Append (hash [i].ToString ("x2"));
			}
			return sb.ToString ();
		}
	}
}
