/*
 * Turns JSON text into JSON2Object and JSON2Array trees in two passes. First, lexicalAnalysis cuts
 * the text into a list of string tokens. Then readJSON2Object and readJSON2Array walk that list
 * recursively, sharing one index passed by ref that each advances past what it consumes. A reader
 * returns false on a token it cannot accept and the false passes up the chain, but the public
 * parse methods ignore it and return the partial tree. A nested container inside an array is added
 * before its contents are read, while an object member is stored only after its nested read
 * succeeds.
 */
using System;
using System.Collections.Generic;

namespace jp_co_norterix_data
{
	public static class JSON2Parser
	{
		/// <summary>
		/// These are the six structural characters, and each becomes its own one-character token,
		/// so the readers can match tokens with plain string equality.
		/// </summary>
		private static bool isKeyword (char c)
		{
			if (c == '{') {
				return true;
			} else if (c == '}') {
				return true;
			} else if (c == '[') {
				return true;
			} else if (c == ']') {
				return true;
			} else if (c == ':') {
				return true;
			} else if (c == ',') {
				return true;
			} else {
				return false;
			}
		}
		
		/// <summary>
		/// The lexer takes the longest run of these characters as one token, so "-1.5e3" stays
		/// whole, and the readers decide later whether it is an integer or a float.
		/// </summary>
		private static bool isNumeric (char c)
		{
			if ('0' <= c && c <= '9') {
				return true;
			} else if (c == '+') {
				return true;
			} else if (c == '-') {
				return true;
			} else if (c == '.') {
				return true;
			} else if (c == 'e') {
				return true;
			} else if (c == 'E') {
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Expects t_list[index] to be "[" and leaves index just past the matching "]". Commas are
		/// passed over without checking where they fall. A ":" or "}" inside the array ends the
		/// parse with false.
		/// </summary>
		private static bool readJSON2Array (JSON2Array jsonAry, List<string> t_list, ref int index)
		{
			if (t_list.Count <= index) {
				return false;
			} else if (t_list [index] != "[") {
				return false;
			}
			++index;
			while (index < t_list.Count) {
				string t = t_list [index];
				if (t == "{") {
					// The node is added before its contents are read, so it stays in the array
					// even if that read fails.
					JSON2Node node = new JSON2Node ();
					node.type = JSONType.JTObject;
					node.oVal = new JSON2Object ();
					jsonAry.nodes.Add (node);
					bool r = readJSON2Object (node.oVal, t_list, ref index);
					if (!r) {
						return false;
					}
				} else if (t == "}") {
					return false;
				} else if (t == "[") {
					JSON2Node node = new JSON2Node ();
					node.type = JSONType.JTArray;
					node.aAry = new JSON2Array ();
					jsonAry.nodes.Add (node);
					bool r = readJSON2Array (node.aAry, t_list, ref index);
					if (!r) {
						return false;
					}
				} else if (t == "]") {
					++index;
					break;
				} else if (t == ",") {
					++index;
					continue;
				} else if (t == ":") {
					return false;
				} else if (t[0] == '"') {
					// Strips the surrounding quotes and stores the text between them as written.
					string value = t.Substring (1, t.Length - 2);
					++index;
					JSON2Node node = new JSON2Node ();
					node.type = JSONType.JTString;
					node.sVal = value;
					jsonAry.nodes.Add (node);
				} else if (isNumeric (t[0])) {
					++index;
					JSON2Node node = new JSON2Node ();
					// Only a dot marks a float: "2.5" becomes JTFloat, while "25" and "1e3" become
					// JTInteger.
					node.type = (t.IndexOf (".") < 0) ? JSONType.JTInteger : JSONType.JTFloat;
					node.sVal = t;
					jsonAry.nodes.Add (node);
				} else if (t == "true" || t == "false") {
					++index;
					JSON2Node node = new JSON2Node ();
					node.type = JSONType.JTBoolean;
					node.sVal = t;
					jsonAry.nodes.Add (node);
				} else if (t == "null") {
					++index;
					JSON2Node node = new JSON2Node ();
					node.type = JSONType.JTNull;
					jsonAry.nodes.Add (node);
				} else {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Expects "{" at index, and the Type state tracks whether a key or a value comes next: ","
		/// switches to key and ":" switches to value. In key state a quoted token becomes the
		/// pending key, while an object, array, number or boolean ends the parse with false. In
		/// value state each value is stored under the pending key.
		/// </summary>
		private static bool readJSON2Object (JSON2Object json, List<string> t_list, ref int index)
		{
			if (t_list.Count <= index) {
				return false;
			} else if (t_list [index] != "{") {
				return false;
			}
			++index;
			Type type = Type.TypeKey;
			string key = string.Empty;
			while (index < t_list.Count) {
				string t = t_list [index];
				if (t[0] == '{') {
					if (type == Type.TypeKey) {
						return false;
					} else if (type == Type.TypeValue) {
						JSON2Node node = new JSON2Node ();
						node.type = JSONType.JTObject;
						node.oVal = new JSON2Object ();
						bool r = readJSON2Object (node.oVal, t_list, ref index);
						if (!r) {
							return false;
						}
						// Indexer assignment means a repeated key keeps its last value, so
						// {"a":1,"a":2} gives a = 2.
						json.nodes[key] = node;
					}
				} else if (t == "}") {
					++index;
					break;
				} else if (t == "[") {
					if (type == Type.TypeKey) {
						return false;
					} else if (type == Type.TypeValue) {
						JSON2Node node = new JSON2Node ();
						node.type = JSONType.JTArray;
						node.aAry = new JSON2Array ();
						bool r = readJSON2Array (node.aAry, t_list, ref index);
						if (!r) {
							return false;
						}
						json.nodes[key] = node;
					}
				} else if (t == "]") {
					return false;
				} else if (t == ",") {
					++index;
					type = Type.TypeKey;
					continue;
				} else if (t == ":") {
					++index;
					type = Type.TypeValue;
					continue;
				} else if (t[0] == '"') {
					string s = t.Substring (1, t.Length - 2);
					++index;
					if (type == Type.TypeKey) {
						key = s;
					} else if (type == Type.TypeValue) {
						JSON2Node node = new JSON2Node ();
						node.type = JSONType.JTString;
						node.sVal = s;
						json.nodes[key] = node;
					}
				} else if (isNumeric (t[0])) {
					++index;
					if (type == Type.TypeKey) {
						return false;
					} else if (type == Type.TypeValue) {
						JSON2Node node = new JSON2Node ();
						node.type = (t.IndexOf (".") < 0) ? JSONType.JTInteger : JSONType.JTFloat;
						node.sVal = t;
						json.nodes[key] = node;
					}
				} else if (t == "true" || t == "false") {
					++index;
					if (type == Type.TypeKey) {
						return false;
					} else if (type == Type.TypeValue) {
						JSON2Node node = new JSON2Node ();
						node.type = JSONType.JTBoolean;
						node.sVal = t;
						json.nodes[key] = node;
					}
				} else if (t == "null") {
					// A null value stores nothing, so its key reads as missing.
					++index;
				} else {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Splits s into punctuation, quoted strings, runs of number characters, and true/false/null;
		/// whitespace and any other character are dropped without notice.
		/// </summary>
		private static List<string> lexicalAnalysis (string s)
		{
			List<string> list = new List<string> ();
			// Null or empty input gives no tokens, so the reader fails at once and parse returns
			// an empty container.
			if (string.IsNullOrEmpty (s)) {
				return list;
			}
			int index = 0;
			while (index < s.Length) {
				char c = s [index];
				if (isKeyword (c)) {
					list.Add (s.Substring (index, 1));
					++index;
					continue;
				} else if (c == '"') {
					int startIndex = index;
					++index;
					// The token runs to the next quote character and keeps the quotes, which the
					// readers strip later.
					while (index < s.Length && s [index] != '"') {
						++index;
					}
					if (index < s.Length && s [index] == '"') {
						++index;
					}
					int endIndex = index;
					list.Add (s.Substring (startIndex, endIndex - startIndex));
					continue;
				} else if (isNumeric (c)) {
					int startIndex = index;
					while (index < s.Length && isNumeric (s [index])) {
						++index;
					}
					int endIndex = index;
					list.Add (s.Substring (startIndex, endIndex - startIndex));
					continue;
				} else if (string.CompareOrdinal (s, index, "true", 0, 4) == 0) {
					index += 4;
					list.Add ("true");
					continue;
				} else if (string.CompareOrdinal (s, index, "false", 0, 5) == 0) {
					index += 5;
					list.Add ("false");
					continue;
				} else if (string.CompareOrdinal (s, index, "null", 0, 4) == 0) {
					index += 4;
					list.Add ("null");
					continue;
				} else {
					++index;
				}
			}
			return list;
		}

		public static JSON2Object parseObject (string s)
		{
			JSON2Object json = new JSON2Object ();
			int index = 0;
			// The bool result is unused, so after a failure json still holds the members read
			// before the stop.
			bool r = readJSON2Object (json, lexicalAnalysis (s), ref index);
			return json;
		}

		public static JSON2Array parseArray (string s)
		{
			JSON2Array jsonAry = new JSON2Array ();
			int index = 0;
			List<string> t_list = lexicalAnalysis (s);
			bool r = readJSON2Array (jsonAry, lexicalAnalysis (s), ref index);
			return jsonAry;
		}

		/// <summary>
		/// Marks which half of a key/value pair readJSON2Object expects next.
		/// </summary>
		private enum Type
		{
			TypeNone,
			TypeKey,
			TypeValue,
		}
	}
}
