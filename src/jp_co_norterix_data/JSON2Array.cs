/*
 * Holds an ordered JSON array as a list of JSON2Node values and gives typed getters and putters
 * over it. Every getter checks the index first and returns the fallback when it is out of range.
 * Otherwise the node's stored text goes through Parser, which turns unparsable text into 0 or
 * false rather than the fallback. Put methods wrap each value in a new node with a matching type
 * tag and store numbers and booleans as text. They insert at a given position or append to the
 * end. Parsing from text goes through JSON2Parser.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace jp_co_norterix_data
{
	public class JSON2Array
	{
		public JSON2Array ()
		{
			nodes = new List<JSON2Node> ();
		}

		/// <summary>
		/// Callers get the live list, so changes made through it skip the put methods, and only
		/// swap replaces the list.
		/// </summary>
		public List<JSON2Node> nodes { get; private set; }
		public int size ()
		{
			return nodes.Count;
		}
		public string getString (int index, string fallback)
		{
			// Example: with a string node "abc" at index 0, getInt(0, 7) returns 0 from Parser,
			// while getInt(5, 7) returns 7.
			if (index < 0 || size () <= index) {
				return fallback;
			}
			// Returns the stored text for any node type, and null for object, array and null nodes.
			return nodes [index].sVal;
		}
		public long getLong (int index, long fallback)
		{
			if (index < 0 || size () <= index) {
				return fallback;
			}
			return Parser.parseLong (nodes [index].sVal);
		}
		public int getInt (int index, int fallback)
		{
			if (index < 0 || size () <= index) {
				return fallback;
			}
			return Parser.parseInt (nodes [index].sVal);
		}
		public float getFloat (int index, float fallback)
		{
			if (index < 0 || size () <= index) {
				return fallback;
			}
			return Parser.parseFloat (nodes [index].sVal);
		}
		public bool getBoolean (int index, bool fallback)
		{
			if (index < 0 || size () <= index) {
				return fallback;
			}
			return Parser.parseBool (nodes [index].sVal);
		}
		public string getString (int index)
		{
			return getString (index, string.Empty);
		}
		public long getLong (int index)
		{
			return getLong (index, 0);
		}
		public int getInt (int index)
		{
			return getInt (index, 0);
		}
		public float getFloat (int index)
		{
			return getFloat (index, 0.0f);
		}
		public bool getBoolean (int index)
		{
			return getBoolean (index, false);
		}
		public JSON2Object getJSON2Object (int index)
		{
			if (index < 0 || size () <= index) {
				return null;
			}
			// A node of any other type also gives null here, the same result as an out-of-range
			// index.
			return nodes [index].oVal;
		}
		public JSON2Array getJSON2Array (int index)
		{
			if (index < 0 || size () <= index) {
				return null;
			}
			return nodes [index].aAry;
		}
		public bool putString (int index, string val)
		{
			JSON2Node node = new JSON2Node ();
			node.type = JSONType.JTString;
			node.sVal = val;
			// List.Insert accepts positions 0 through Count and throws outside that range, so true
			// is returned only after a successful insert.
			nodes.Insert (index, node);
			return true;
		}
		public bool putString (string val)
		{
			return putString (nodes.Count, val);
		}
		public bool putLong (int index, long val)
		{
			JSON2Node node = new JSON2Node ();
			node.type = JSONType.JTInteger;
			node.sVal = val.ToString ();
			nodes.Insert (index, node);
			return true;
		}
		public bool putLong (long val)
		{
			return putLong (nodes.Count, val);
		}
		public bool putInt (int index, int val)
		{
			JSON2Node node = new JSON2Node ();
			node.type = JSONType.JTInteger;
			node.sVal = val.ToString ();
			nodes.Insert (index, node);
			return true;
		}
		public bool putInt (int val)
		{
			return putInt (nodes.Count, val);
		}
		public bool putFloat (int index, float val)
		{
			JSON2Node node = new JSON2Node ();
			node.type = JSONType.JTFloat;
			// ToString uses the invariant culture, so 1.5 is written as "1.5" in every locale.
			node.sVal = val.ToString (CultureInfo.InvariantCulture);
			nodes.Insert (index, node);
			return true;
		}
		public bool putFloat (float val)
		{
			return putFloat (nodes.Count, val);
		}
		public bool putBoolean (int index, bool val)
		{
			JSON2Node node = new JSON2Node ();
			node.type = JSONType.JTBoolean;
			node.sVal = val ? "true" : "false";
			nodes.Insert (index, node);
			return true;
		}
		public bool putBoolean (bool val)
		{
			return putBoolean (nodes.Count, val);
		}
		public bool putJSON2Object (int index, JSON2Object val)
		{
			JSON2Node node = new JSON2Node ();
			node.type = JSONType.JTObject;
			node.oVal = val;
			nodes.Insert (index, node);
			return true;
		}
		public bool putJSON2Object (JSON2Object val)
		{
			return putJSON2Object (nodes.Count, val);
		}
		public bool putJSON2Array (int index, JSON2Array val)
		{
			JSON2Node node = new JSON2Node ();
			node.type = JSONType.JTArray;
			node.aAry = val;
			nodes.Insert (index, node);
			return true;
		}
		public bool putJSON2Array (JSON2Array val)
		{
			return putJSON2Array (nodes.Count, val);
		}
		/// <summary>
		/// Trades only the node lists, so each object keeps its identity and rhs still refers to
		/// the same array afterwards.
		/// </summary>
		public void swap (ref JSON2Array rhs)
		{
			List<JSON2Node> tn = rhs.nodes;
			rhs.nodes = nodes;
			nodes = tn;
		}
		/// <summary>
		/// Parse failures are not reported, and the result holds whatever was read before the stop,
		/// which is empty if nothing was read.
		/// </summary>
		public static JSON2Array loadJSON2Array (string s)
		{
			return JSON2Parser.parseArray (s);
		}
	}
}
