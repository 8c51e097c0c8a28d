/*
 * Represents one JSON value as a type tag plus one of three payloads: text for strings, numbers
 * and booleans, a nested object, or a nested array. Equality compares the text and the two nested
 * references by identity but not the tag, so integer "1" and string "1" compare equal.
 */
namespace jp_co_norterix_data
{
	public class JSON2Node
	{
		public JSONType type;
		public string sVal;
		public JSON2Object oVal;
		public JSON2Array aAry;

		public static bool operator == (JSON2Node lhs, JSON2Node rhs)
		{
			if (lhs.sVal != rhs.sVal) {
				return false;
			}
			if (lhs.oVal != rhs.oVal) {
				return false;
			}
			if (lhs.aAry != rhs.aAry) {
				return false;
			}
			return true;
		}
		
		public static bool operator != (JSON2Node lhs, JSON2Node rhs)
		{
			return (lhs == rhs) == false;
		}

		private void swap (JSON2Node rhs)
		{
			JSONType te = rhs.type;
			rhs.type = type;
			type = te;
			
			string ts = rhs.sVal;
			rhs.sVal = sVal;
			sVal = ts;
			
			oVal.swap (ref rhs.oVal);
			aAry.swap (ref rhs.aAry);
		}
	}
}
