/*
 * Tests for JSON2Object, JSON2Array and JSON2Parser: nested values built with the put methods must
 * come back with the same values and types after ToString and parsing. The text must also be valid
 * JSON that System.Text.Json reads when the culture uses a decimal comma. Nulls keep their place
 * in arrays but read as missing keys in objects. Malformed input yields whatever was parsed before
 * the fault.
 */
using System.Globalization;
using jp_co_norterix_data;
using Xunit;

namespace VelteRo.Tests
{
	public class Json2Tests
	{
		[Fact]
		public void NestedObjectSurvivesSerializeAndParse()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture; // floats are written and read in the current culture
			JSON2Object inner = new JSON2Object ();
			// 1L << 40 is 1099511627776, beyond Int32.MaxValue, so getLong has to keep the full
			// 64-bit value.
			inner.putLong ("big", 1L << 40);
			JSON2Array ary = new JSON2Array ();
			ary.putInt (-3);
			ary.putString ("x y");
			ary.putJSON2Object (inner);
			ary.putJSON2Array (new JSON2Array ());
			JSON2Object root = new JSON2Object ();
			root.putString ("s", "abc");
			root.putInt ("i", -42);
			root.putFloat ("f", 1.5f);
			root.putBoolean ("b", true);
			root.putJSON2Array ("a", ary);
			root.putJSON2Object ("o", inner);

			JSON2Object back = JSON2Object.loadJSON2Object (root.ToString ());

			Assert.Equal ("abc", back.getString ("s"));
			Assert.Equal (-42, back.getInt ("i"));
			Assert.Equal (JSONType.JTFloat, back.nodes ["f"].type);
			Assert.Equal (1.5f, back.getFloat ("f"));
			Assert.True (back.getBoolean ("b"));
			Assert.Equal (1L << 40, back.getJSON2Object ("o").getLong ("big"));
			JSON2Array a = back.getJSON2Array ("a");
			Assert.Equal (4, a.size ());
			Assert.Equal (-3, a.getInt (0));
			Assert.Equal ("x y", a.getString (1));
			Assert.Equal (1L << 40, a.getJSON2Object (2).getLong ("big"));
			Assert.Equal (0, a.getJSON2Array (3).size ());
			// The parsed tree must serialize to exactly the same text as the original.
			Assert.Equal (root.ToString (), back.ToString ());
		}

		[Fact]
		public void WhatIsSentIsJsonAJsonReaderReadsBackUnderADecimalCommaCulture()
		{
			// A clone of the invariant culture with ',' as decimal separator would print 1.5 as
			// "1,5" if the writer used it; the finally block restores the culture for later tests.
			CultureInfo culture = CultureInfo.CurrentCulture, comma = (CultureInfo)CultureInfo.InvariantCulture.Clone ();
			comma.NumberFormat.NumberDecimalSeparator = ",";
			comma.NumberFormat.NumberGroupSeparator = ".";
			CultureInfo.CurrentCulture = comma;
			try {
				JSON2Object root = new JSON2Object ();
				root.putString ("s", "a \"quote\", a \\ and\na new line");
				root.putFloat ("f", 1.5f);
				// A standard JSON reader checks that the quote, backslash and newline escapes and
				// the number are valid JSON.
				System.Text.Json.Nodes.JsonNode back = System.Text.Json.Nodes.JsonNode.Parse (root.ToString ());
				Assert.Equal ("a \"quote\", a \\ and\na new line", (string)back ["s"]);
				Assert.Equal (1.5, (double)back ["f"]);
				Assert.Equal (1.5f, JSON2Object.loadJSON2Object (root.ToString ()).getFloat ("f"));
			} finally {
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void ANullKeepsItsPlaceInAnArrayAndReadsAsMissingInAnObject()
		{
			JSON2Object obj = JSON2Parser.parseObject ("{\"a\":[null,2],\"b\":null,\"c\":3}");
			JSON2Array a = obj.getJSON2Array ("a");
			Assert.Equal (2, a.size ());
			Assert.Null (a.getJSON2Object (0));
			Assert.Equal (2, a.getInt (1));
			Assert.False (obj.has ("b"));
			Assert.Equal (3, obj.getInt ("c"));
			Assert.Contains ("[null,2]", obj.ToString ());
		}

		[Fact]
		public void MalformedInputGivesWhatWasReadBeforeTheFault()
		{
			// The parser stops at the stray ']' but keeps "a", which it had already read.
			JSON2Object obj = JSON2Parser.parseObject ("{\"a\":1,\"b\":]");
			Assert.Equal (1, obj.getInt ("a"));
			Assert.False (obj.has ("b"));

			JSON2Array ary = JSON2Parser.parseArray ("[1,{\"k\":2},}");
			Assert.Equal (2, ary.size ());
			Assert.Equal (2, ary.getJSON2Object (1).getInt ("k"));

			// Input that is not an object, or is null, gives an empty object instead of throwing.
			Assert.Empty (JSON2Parser.parseObject ("[1]").nodes);
			Assert.Empty (JSON2Parser.parseObject (null).nodes);
		}
	}
}
