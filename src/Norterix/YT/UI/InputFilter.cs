/*
 * Removes characters that are not allowed from a Unity InputField as the text changes. An instance
 * wraps one field. AddFilterType picks a FilterDelegate for a FilterType, either a TextFilter
 * method or Kana, and AddFilter registers an onValueChanged listener that writes the filtered text
 * back whenever it differs. Calls can be chained. RemoveListener clears every listener on the
 * field, including any added elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.UI;

using Norterix.YT.Text;

namespace Norterix.YT.UI
{
	/// <summary>
	/// InputFilter クラス.
	/// </summary>
	/// <remarks>
	/// InputField の onValueChanged にフィルタを登録し,入力された文字列から許可しない文字を取り除きます.
	/// </remarks>
	public class InputFilter
	{
		/// <summary>文字列を受け取り,許可する文字だけを残した文字列を返すフィルタ.</summary>
		public delegate string FilterDelegate( string s );

		/// <summary>フィルタの種類.Kana 以外は TextFilter の同名のメソッドを使う.</summary>
		public enum FilterType
		{
			/// <summary>
			/// The values follow declaration order, from Number = 0 to Kana = 7; ValueOfFilterType
			/// accepts only these.
			/// </summary>
			Number,
			Digit,
			XDigit,
			Alphabet,
			AlNum,
			Graph,
			Print,
			Kana,
		}

		/// <summary>平仮名,全角カタカナ,半角カタカナ,全角スペース.</summary>
		private static readonly HashSet<char> kana_ = new CharacterList( new HashSet<char>() )
			.AddHira().AddFullKana().AddHalfKana().AddFullSpace().List;

		private InputField field_;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="field">フィルタを掛ける入力欄.</param>
		public InputFilter( InputField field )
		{
			field_ = field;
		}

		/// <summary>
		/// 入力欄の onValueChanged のリスナーを全て取り除く.
		/// </summary>
		/// <returns>このオブジェクト.</returns>
		public InputFilter RemoveListener()
		{
			// This removes every listener added through onValueChanged.AddListener, including
			// those from other code.
			field_.onValueChanged.RemoveAllListeners();
			return this;
		}

		/// <summary>
		/// 種類を指定してフィルタを追加する.
		/// </summary>
		/// <param name="type">フィルタの種類.</param>
		/// <returns>このオブジェクト.</returns>
		public InputFilter AddFilterType( FilterType type )
		{
			// Each call adds one more listener, so several types can be combined; they run in the
			// order they were added.
			AddFilter( field_, FilterOf( type ) );
			return this;
		}

		/// <summary>
		/// 入力欄の文字列が変わるたびにフィルタを掛け,結果が異なれば入力欄の文字列を置き換える.
		/// </summary>
		/// <param name="field">入力欄.</param>
		/// <param name="filter">フィルタ.</param>
		public static void AddFilter( InputField field, FilterDelegate filter )
		{
			field.onValueChanged.AddListener( ( string changed ) => {
				// 先のリスナーが置き換えた後の文字列に掛けるため,引数ではなく現在の文字列を使う.
				string s = field.text;
				string t = filter( s );
				// The text is written back only when the filter removed something, so unchanged
				// input is not assigned again.
				if( t != s ) {
					field.text = t;
				}
			} );
		}

		/// <summary>
		/// 数値を FilterType に変換する.
		/// </summary>
		/// <param name="value">FilterType の値.</param>
		/// <returns>FilterType.</returns>
		public static FilterType ValueOfFilterType( int value )
		{
			// A value such as 8 or -1 is rejected here instead of being cast to an undefined
			// FilterType.
			if( !Enum.IsDefined( typeof( FilterType ), value ) ) {
				throw new ArgumentOutOfRangeException( "value", "InputFilter.ValueOfFilterType error. value = " + value + "." );
			}
			return (FilterType)value;
		}

		private static FilterDelegate FilterOf( FilterType type )
		{
			switch( type ) {
			case FilterType.Number:		return TextFilter.Number;
			case FilterType.Digit:		return TextFilter.Digit;
			case FilterType.XDigit:		return TextFilter.XDigit;
			case FilterType.Alphabet:	return TextFilter.Alphabet;
			case FilterType.AlNum:		return TextFilter.AlNum;
			case FilterType.Graph:		return TextFilter.Graph;
			case FilterType.Print:		return TextFilter.Print;
			case FilterType.Kana:		return Kana;
			default:
				// Reached only by a FilterType cast from a number outside the declared members.
				throw new ArgumentOutOfRangeException( "type", "InputFilter.AddFilterType error. type = " + type + "." );
			}
		}

		private static string Kana( string s )
		{
			StringBuilder sb = new StringBuilder();
			// Each UTF-16 char is checked on its own against kana_. Matching chars keep their
			// order and all others are dropped, so an empty string gives an empty string.
			for( int i = 0; i < s.Length; i++ ) {
				if( kana_.Contains( s[i] ) ) {
					sb.Append( s[i] );
				}
			}
			return sb.ToString();
		}
	}
}
