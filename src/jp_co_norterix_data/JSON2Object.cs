/*
 * Holds a JSON object as a dictionary from key to JSON2Node, with typed getters and putters that
 * match JSON2Array. Getters return the fallback only when the key is missing. A present key's text
 * goes through Parser, so malformed text yields 0 or false. Put methods refuse a key that already
 * exists and return false instead of overwriting it. ToString and loadJSON2Object link this type
 * to JSON2Serializer and JSON2Parser.
 */
using System.Collections.Generic;

namespace jp_co_norterix_data
{
	public class JSON2Object
	{
		public JSON2Object ()
		{
			nodes = new Dictionary<string, JSON2Node> ();
		}

		/// <summary>
		/// The serializer writes members in this dictionary's enumeration order, and it does not
		/// sort them by key.
		/// </summary>
		public Dictionary<string, JSON2Node> nodes { get ; private set; }

		public bool has (string s)
		{
			return nodes.ContainsKey (s);
		}
		public string getString (string s, string fallback)
		{
			// Example: with "n" holding "x", getInt("n", 5) gives 0, and with no "n" it gives 5. A
			// parsed null value is never stored, so its key also gives the fallback.
			if (has (s) == false) {
				return fallback;
			}
			// Object and array members hold no text, so this returns null for them.
			return nodes [s].sVal;
		}
		public long getLong (string s, long fallback)
		{
			if (has (s) == false) {
				return fallback;
			}
			return Parser.parseLong (nodes [s].sVal);
		}
		public int getInt (string s, int fallback)
		{
			if (has (s) == false) {
				return fallback;
			}
			return Parser.parseInt (nodes [s].sVal);
		}
		public float getFloat (string s, float fallback)
		{
			if (has (s) == false) {
				return fallback;
			}
			return Parser.parseFloat (nodes [s].sVal);
		}
		public bool getBoolean (string s, bool fallback)
		{
			if (has (s) == false) {
				return fallback;
			}
			return Parser.parseBool (nodes [s].sVal);
		}
		public string getString (string s)
		{
			return getString (s, string.Empty);
		}
		public long getLong (string s)
		{
			return getLong (s, 0);
		}
		public int getInt (string s)
		{
			return getInt (s, 0);
		}
		public float getFloat (string s)
		{
			return getFloat (s, 0.0f);
		}
		public bool getBoolean (string s)
		{
			return getBoolean (s, false);
		}
		public JSON2Object getJSON2Object (string s)
		{
			if (has (s) == false) {
				return null;
			}
			return nodes [s].oVal;
		}
		public JSON2Array getJSON2Array (string s)
		{
			if (has (s) == false) {
				return null;
			}
			return nodes [s].aAry;
		}
		public bool putString (string key, string val)
		{
			// A repeated put keeps the first value: putInt("a", 1) followed by putInt("a", 2)
			// leaves 1 and returns false. A null key throws from ContainsKey.
			if (has (key)) {
				return false;
			}
			JSON2Node node = new JSON2Node ();
			node.type = JSONType.JTString;
			node.sVal = val;
			nodes [key] = node;
			return true;
		}
		public bool putLong (string key, long val)
		{
			if (has (key)) {
				return false;
			}
			JSON2Node node = new JSON2Node ();
			node.type = JSONType.JTInteger;
			node.sVal = val.ToString ();
			nodes [key] = node;
			return true;
		}
		public bool putInt (string key, int val)
		{
			if (has (key)) {
				return false;
			}
			JSON2Node node = new JSON2Node ();
			node.type = JSONType.JTInteger;
			node.sVal = val.ToString ();
			nodes [key] = node;
			return true;
		}
		public bool putFloat (string key, float val)
		{
			if (has (key)) {
				return false;
			}
			JSON2Node node = new JSON2Node ();
			node.type = JSONType.JTFloat;
			// Formatted with the invariant culture so the decimal separator is always a dot.
			node.sVal = val.ToString (System.Globalization.CultureInfo.InvariantCulture);
			nodes [key] = node;
			return true;
		}
		public bool putBoolean (string key, bool val)
		{
			if (has (key)) {
				return false;
			}
			JSON2Node node = new JSON2Node ();
			node.type = JSONType.JTBoolean;
			node.sVal = val ? "true" : "false";
			nodes [key] = node;
			return true;
		}
		public bool putJSON2Object (string key, JSON2Object val)
		{
			if (has (key)) {
				return false;
			}
			JSON2Node node = new JSON2Node ();
			node.type = JSONType.JTObject;
			node.oVal = val;
			nodes [key] = node;
			return true;
		}
		public bool putJSON2Array (string key, JSON2Array val)
		{
			if (has (key)) {
				return false;
			}
			JSON2Node node = new JSON2Node ();
			node.type = JSONType.JTArray;
			node.aAry = val;
			nodes [key] = node;
			return true;
		}
		/// <summary>
		/// Returns compact JSON text with no whitespace.
		/// </summary>
		public override string ToString ()
		{
			return JSON2Serializer.serialize (this);
		}

		/// <summary>
		/// Trades only the dictionaries, so both objects keep their identity.
		/// </summary>
		public void swap (ref JSON2Object rhs)
		{
			Dictionary<string, JSON2Node> td = rhs.nodes;
			rhs.nodes = nodes;
			nodes = td;
		}

		/// <summary>
		/// Parse failures are not reported, and members read before the stop are kept.
		/// </summary>
		public static JSON2Object loadJSON2Object (string s)
		{
			return JSON2Parser.parseObject (s);
		}
	}
}
