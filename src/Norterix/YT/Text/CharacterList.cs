using System.Collections.Generic;

namespace Norterix.YT.Text
{
	/// <summary>
	/// 入力許可文字のリスト生成用ヘルパー
	/// </summary>
    public class CharacterList
    {
	    /// <summary>
	    /// This is the caller's own set, not a copy. Every Add call modifies it, and List returns
	    /// the same instance.
	    /// </summary>
	    private HashSet<char> list_;

		/// <summary>
		/// リストを渡して初期化
		/// </summary>
		/// <param name="list">文字のリスト</param>
	    public CharacterList( HashSet<char> list ) {
		    list_ = list;
	    }
	    
		/// <summary>
		/// リストを取得
		/// </summary>
		public HashSet<char>	List {
			get {
				return list_;
			}
		}

		/// <summary>
		/// ASCII 符号から'+','-','0'～'9'の文字リストを生成
		/// </summary>
		/// <param name="list">出力先</param>
		/// <returns>出力先</returns>
		public static HashSet<char>	AddNumber( HashSet<char> list ) {
			// Signs are added alongside the digits. AddDigit adds digits only.
			list.Add( '+' );
			list.Add( '-' );
			for( char c = '0'; c <= '9'; c++ ) {
				list.Add( c );
			}
			return list;
		}

		/// <summary>
		/// ASCII 符号から'+','-','0'～'9'の文字リストを生成
		/// </summary>
		/// <returns>出力先</returns>
		public CharacterList		AddNumber() {
			AddNumber( list_ );
			return this;
		}

		/// <summary>
		/// ASCII 符号から'0'～'9'の文字リストを生成
		/// </summary>
		/// <param name="list">出力先</param>
		/// <returns>出力先</returns>
		public static HashSet<char>	AddDigit( HashSet<char> list ) {
			for( char c = '0'; c <= '9'; c++ ) {
				list.Add( c );
			}
			return list;
		}

		/// <summary>
		/// ASCII 符号から'0'～'9'の文字リストを生成
		/// </summary>
		/// <returns>出力先</returns>
		public CharacterList		AddDigit() {
			AddDigit( list_ );
			return this;
		}

		/// <summary>
		/// ASCII 符号から'0'～'9'、'A'～'F'、'a'～'f'の文字リストを生成
		/// </summary>
		/// <param name="list">出力先</param>
		/// <returns>出力先</returns>
		public static HashSet<char>	AddXDigit( HashSet<char> list ) {
			for( char c = '0'; c <= '9'; c++ ) {
				list.Add( c );
			}
			for( char c = 'A'; c <= 'F'; c++ ) {
				list.Add( c );
			}
			for( char c = 'a'; c <= 'f'; c++ ) {
				list.Add( c );
			}
			return list;
		}

		/// <summary>
		/// ASCII 符号から'0'～'9'、'A'～'F'、'a'～'f'の文字リストを生成
		/// </summary>
		/// <returns>出力先</returns>
		public CharacterList		AddXDigit() {
			AddXDigit( list_ );
			return this;
		}

		/// <summary>
		/// ASCII 符号から'a'～'z'、'A'～'Z'の文字リストを生成
		/// </summary>
		/// <param name="list">出力先</param>
		/// <returns>出力先</returns>
		public static HashSet<char>	AddAlphabet( HashSet<char> list ) {
			for( char c = 'a'; c <= 'z'; c++ ) {
				list.Add( c );
			}
			for( char c = 'A'; c <= 'Z'; c++ ) {
				list.Add( c );
			}
			return list;
		}

		/// <summary>
		/// ASCII 符号から'a'～'z'、'A'～'Z'の文字リストを生成
		/// </summary>
		/// <returns>出力先</returns>
		public CharacterList		AddAlphabet() {
			AddAlphabet( list_ );
			return this;
		}

		/// <summary>
		/// ASCII 符号から'a'～'z'、'A'～'Z'、'0'～'9'の文字リストを生成
		/// </summary>
		/// <param name="list">出力先</param>
		/// <returns>出力先</returns>
		public static HashSet<char>	AddAlNum( HashSet<char> list ) {
			for( char c = 'a'; c <= 'z'; c++ ) {
				list.Add( c );
			}
			for( char c = 'A'; c <= 'Z'; c++ ) {
				list.Add( c );
			}
			for( char c = '0'; c <= '9'; c++ ) {
				list.Add( c );
			}
			return list;
		}

		/// <summary>
		/// ASCII 符号から'a'～'z'、'A'～'Z'、'0'～'9'の文字リストを生成
		/// </summary>
		/// <returns>出力先</returns>
		public CharacterList AddAlNum() {
			AddAlNum( list_ );
			return this;
		}

		/// <summary>
		/// ASCII 符号から'!'～'~'の文字リストを生成
		/// </summary>
		/// <param name="list">出力先</param>
		/// <returns>出力先</returns>
		public static HashSet<char>	AddGraph( HashSet<char> list ) {
			// '!' to '~' leaves out the space. AddPrint includes it.
			for( char c = '!'; c <= '~'; c++ ) {
				list.Add( c );
			}
			return list;
		}

		/// <summary>
		/// ASCII 符号から'!'～'~'の文字リストを生成
		/// </summary>
		/// <returns>出力先</returns>
		public CharacterList		AddGraph() {
			AddGraph( list_ );
			return this;
		}

		/// <summary>
		/// ASCII 符号から' '～'~'の文字リストを生成
		/// </summary>
		/// <param name="list">出力先</param>
		/// <returns>出力先</returns>
		public static HashSet<char>	AddPrint( HashSet<char> list ) {
			for( char c = ' '; c <= '~'; c++ ) {
				list.Add( c );
			}
			return list;
		}

		/// <summary>
		/// ASCII 符号から' '～'~'の文字リストを生成
		/// </summary>
		/// <returns>出力先</returns>
		public CharacterList		AddPrint() {
			AddPrint( list_ );
			return this;
		}

		/// <summary>
		/// 平仮名から移動
		/// </summary>
		/// <param name="list">出力先</param>
		/// <returns>出力先</returns>
		public static HashSet<char>	AddHira( HashSet<char> list ) {
			// Bounds are inclusive by code point, so every character between 'ぁ' and 'ん' is added.
			for (char c = 'ぁ'; c <= 'ん'; c++ ) {
				list.Add( c );
			}
			return list;
		}

		/// <summary>
		/// 平仮名から移動
		/// </summary>
		/// <returns>出力先</returns>
		public CharacterList		AddHira() {
			AddHira( list_ );
			return this;
		}

		/// <summary>
		/// 全角カタカナから移動
		/// </summary>
		/// <param name="list">出力先</param>
		/// <returns>出力先</returns>
		public static HashSet<char>	AddFullKana( HashSet<char> list ) {
			// Adds every code point from 'ァ' to 'ヶ' inclusive.
			for (char c = 'ァ'; c <= 'ヶ'; c++ ) {
				list.Add( c );
			}
			return list;
		}

		/// <summary>
		/// 全角カタカナから移動
		/// </summary>
		/// <returns>出力先</returns>
		public CharacterList		AddFullKana() {
			AddFullKana( list_ );
			return this;
		}

		/// <summary>
		/// 半角カタカナから移動
		/// </summary>
		/// <param name="list">出力先</param>
		/// <returns>出力先</returns>
		public static HashSet<char>	AddHalfKana( HashSet<char> list ) {
			// The upper bound must stay below char.MaxValue. Otherwise c++ would wrap to zero and
			// the loop would never end.
			for (char c = '｡'; c <= '\uFFA0'; c++ ) {
				list.Add( c );
			}
			return list;
		}

		/// <summary>
		/// 半角カタカナから移動
		/// </summary>
		/// <returns>出力先</returns>
		public CharacterList		AddHalfKana() {
			AddHalfKana( list_ );
			return this;
		}

		/// <summary>
		/// 全角から0から移動
		/// </summary>
		/// <param name="list">出力先</param>
		/// <returns>出力先</returns>
		public static HashSet<char>	AddFullAlphameric( HashSet<char> list ) {
			// Every full-width code point between '０' and 'ｚ' is added, including the full-width
			// symbols that lie between the digits and the letters.
			for (char c = '０'; c <= 'ｚ'; c++ ) {
				list.Add( c );
			}
			return list;
		}

		/// <summary>
		/// 全角から0から移動
		/// </summary>
		/// <returns>出力先</returns>
		public CharacterList		AddFullAlphameric() {
			AddFullAlphameric( list_ );
			return this;
		}

		/// <summary>
		/// 全角スペースから移動
		/// </summary>
		/// <param name="list">出力先</param>
		/// <returns>出力先</returns>
		public static HashSet<char>	AddFullSpace( HashSet<char> list ) {
			// Adds only the full-width space. The ASCII space comes from AddPrint.
			list.Add( '　' );
			return list;
		}

		/// <summary>
		/// 全角スペースから移動
		/// </summary>
		/// <returns>出力先</returns>
		public CharacterList		AddFullSpace() {
			AddFullSpace( list_ );
			return this;
		}
	}
}
