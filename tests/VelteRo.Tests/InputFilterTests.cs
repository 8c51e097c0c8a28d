using Norterix.YT.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace VelteRo.Tests
{
	public class InputFilterTests
	{
		static InputField NewField ()
		{
			return new GameObject ("f").AddComponent<InputField> ();
		}

		// The numbers are the values the sample scene cycles through, so their order is checked too.
		[Theory]
		[InlineData (0, "-1")]       // Number: leading blanks dropped, sign kept
		[InlineData (1, "1")]        // Digit
		[InlineData (2, "1a")]       // XDigit
		[InlineData (3, "aG")]       // Alphabet
		[InlineData (4, "1aG")]      // AlNum
		[InlineData (5, "-1aG!")]    // Graph
		[InlineData (6, " -1aG!")]   // Print
		[InlineData (7, "あアｱ　")] // Kana: hiragana, both katakana and the full-width space
		public void EachFilterTypeKeepsItsCharacters (int type, string expected)
		{
			InputField field = NewField ();
			new InputFilter (field).AddFilterType (InputFilter.ValueOfFilterType (type));
			field.text = " -1aG!あアｱ　";
			Assert.Equal (expected, field.text);
		}

		[Fact]
		public void RemoveListenerDropsEarlierFiltersAndLaterOnesStack ()
		{
			InputField field = NewField ();
			new InputFilter (field).AddFilterType (InputFilter.FilterType.Digit);
			new InputFilter (field).RemoveListener ().AddFilterType (InputFilter.FilterType.Alphabet);
			InputFilter.AddFilter (field, s => s.ToUpperInvariant ());
			field.text = "a1b";
			Assert.Equal ("AB", field.text);
		}
	}
}
