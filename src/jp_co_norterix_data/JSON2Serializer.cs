/*
 * Writes a JSON2Object tree back out as compact JSON text with no whitespace. serialize starts
 * from an empty string, and the two writers recurse into each other while appending to that one
 * string through a ref parameter. Numbers and booleans are copied from their stored text
 * unchanged, so their form is whatever the put methods or the parser stored.
 */
using System.Collections.Generic;
using System.Text;

namespace jp_co_norterix_data
{
	public static class JSON2Serializer
	{
		private static string escapeJSON2String (string v)
		{
			if (v == null) {
				return string.Empty;
			}
			StringBuilder sb = new StringBuilder (v.Length);
			foreach (char c in v) {
				switch (c) {
				case '"': sb.Append ("\\\""); break;
				case '\\': sb.Append ("\\\\"); break;
				case '\b': sb.Append ("\\b"); break;
				case '\f': sb.Append ("\\f"); break;
				case '\n': sb.Append ("\\n"); break;
				case '\r': sb.Append ("\\r"); break;
				case '\t': sb.Append ("\\t"); break;
				default:
					if (c < 0x20) {
						sb.Append ("\\u").Append (((int)c).ToString ("x4"));
					} else {
						sb.Append (c);
					}
					break;
				}
			}
			return sb.ToString ();
		}

		/// <summary>
		/// A comma goes before every element except the first, so an empty array writes "[]" and
		/// one element writes no comma.
		/// </summary>
		private static void writeJSON2Array (ref string s, JSON2Array jsonAry)
		{
			s += "[";
			for (int i = 0; i < jsonAry.nodes.Count; ++i) {
				JSON2Node node = jsonAry.nodes [i];
				if (i != 0) {
					s += ",";
				}
				if (node.type == JSONType.JTInteger) {
					s += node.sVal;
				} else if (node.type == JSONType.JTFloat) {
					s += node.sVal;
				} else if (node.type == JSONType.JTString) {
					// String values are wrapped in quotes, with quote, backslash and control
					// characters escaped.
					s += "\"";
					s += escapeJSON2String (node.sVal);
					s += "\"";
				} else if (node.type == JSONType.JTBoolean) {
					s += node.sVal;
				} else if (node.type == JSONType.JTObject) {
					writeJSON2Object (ref s, node.oVal);
				} else if (node.type == JSONType.JTArray) {
					writeJSON2Array (ref s, node.aAry);
				} else if (node.type == JSONType.JTNull) {
					s += "null";
				}
			}
			s += "]";
		}

		private static void writeJSON2Object (ref string s, JSON2Object json)
		{
			s += "{";
			// The pairs are copied into a list so they can be indexed, and they are written in the
			// dictionary's enumeration order.
			List<KeyValuePair<string, JSON2Node>> list = new List<KeyValuePair<string, JSON2Node>> (json.nodes);
			for (int i = 0; i < list.Count; ++i) {
				string key = list [i].Key;
				JSON2Node node = list [i].Value;
				if (i != 0) {
					s += ",";
				}
				// Keys are escaped the same way as string values.
				s += "\"" + escapeJSON2String (key) + "\"";
				s += ":";
				if (node.type == JSONType.JTInteger) {
					s += node.sVal;
				} else if (node.type == JSONType.JTFloat) {
					s += node.sVal;
				} else if (node.type == JSONType.JTString) {
					s += "\"";
					s += escapeJSON2String (node.sVal);
					s += "\"";
				} else if (node.type == JSONType.JTBoolean) {
					s += node.sVal;
				} else if (node.type == JSONType.JTObject) {
					writeJSON2Object (ref s, node.oVal);
				} else if (node.type == JSONType.JTArray) {
					writeJSON2Array (ref s, node.aAry);
				}
			}
			s += "}";
		}

		public static string serialize (JSON2Object json)
		{
			string s = string.Empty;
			writeJSON2Object (ref s, json);
			return s;
		}
	}
}
