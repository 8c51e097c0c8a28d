/*
 * Converts stored node text to numbers and booleans without throwing, and returns 0 or false for
 * null, empty or unparsable text. Because of this, the JSON getters' fallback never applies to an
 * in-range but malformed value.
 */
namespace jp_co_norterix_data
{
	public static class Parser
	{
		public static int parseInt (string str)
		{
			if (!string.IsNullOrEmpty(str)) {
				try {
					// Text that is out of range for int, such as "3000000000", throws here and is
					// caught, so it also gives 0.
					return int.Parse (str);
				} catch {
				}
			}
			return 0;
		}
		
		public static long parseLong (string str)
		{
			if (!string.IsNullOrEmpty(str)) {
				try {
					return long.Parse (str);
				} catch {
				}
			}
			return 0;
		}
		
		public static float parseFloat (string str)
		{
			if (!string.IsNullOrEmpty(str)) {
				try {
					// Read in the invariant culture, as the put methods write floats.
					return float.Parse (str, System.Globalization.CultureInfo.InvariantCulture);
				} catch {
				}
			}
			return 0;
		}
		
		public static bool parseBool (string str)
		{
			if (!string.IsNullOrEmpty(str)) {
				try {
					return bool.Parse (str);
				} catch {
				}
			}
			return false;
		}
	}
}
