using System.Text;

namespace Norterix.YT.Text
{
	/// <summary>
	/// テキストフィルタ
	/// </summary>
    public class TextFilter
	{
	    /// <summary>
	    /// Each filter replaces text_ with its result and returns this, so chained calls apply in
	    /// call order.
	    /// </summary>
	    private string		text_;

		/// <summary>
		/// 処理対象の文字列で初期化
		/// </summary>
		/// <param name="text">処理対象の文字列</param>
		public TextFilter( string text ) {
			text_ = text;
		}

		/// <summary>
		/// 処理対象の文字列を取得
		/// </summary>
		public string	Text {
			get {
				return text_;
			}
		}

		/// <summary>
		/// 先頭の'+','-'、空白文字を含めた'0'～'9'以外の文字を省略
		/// </summary>
		/// <param name="s">処理対象の文字列</param>
		/// <returns>文字列</returns>
		public static string	Number( string s ) {
			// s must not be null. The empty check only skips creating the StringBuilder.
			if( s.Length == 0 ) { return string.Empty; }
			StringBuilder	sb = new StringBuilder();
			int ri;
			// Only these leading whitespace characters are skipped. Whitespace after the sign or
			// between digits is dropped by the digit loop.
			for( ri = 0; ri < s.Length; ri++ ) {
				if( 
					s[ri] == ' ' || 
					s[ri] == 12 || 
					s[ri] == '\n' ||
					s[ri] == '\r' ||
					s[ri] == '\t' ||
					s[ri] == 11 
				) {
					continue;
				} else {
					break;
				}
			}
			if( ri < s.Length ) {
				// A sign is kept only as the first non-whitespace character. Examples: "  -1 2a3"
				// gives "-123", "x-5" gives "5", " +" gives "+".
				if( s[ri] == '+' || s[ri] == '-' ) {
					sb.Append( s[ri] );
					ri++;
				}
			}
			for( ; ri < s.Length; ri++ ) {
				// Only ASCII digits pass, so full-width digits are dropped here and in Digit.
				if( '0' <= s[ri] && s[ri] <= '9' ) {
					sb.Append( s[ri] );
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// 先頭の'+','-'、空白文字を含めた'0'～'9'以外の文字を省略
		/// </summary>
		/// <returns>フィルタオブジェクト</returns>
		public TextFilter		Number() {
			text_ = Number( text_ );
			return this;
		}

		/// <summary>
		/// ASCII 符号の'0'～'9'以外の文字を省略
		/// </summary>
		/// <param name="s">処理対象の文字列</param>
		/// <returns>文字列</returns>
		public static string	Digit( string s ) {
			// Unlike Number, signs and whitespace are all dropped. s must not be null.
			StringBuilder	sb = new StringBuilder();
			for( int i = 0; i < s.Length; i++ ) {
				if( '0' <= s[i] && s[i] <= '9' ) {
					sb.Append( s[i] );
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// ASCII 符号の'0'～'9'以外の文字を省略
		/// </summary>
		/// <returns>フィルタオブジェクト</returns>
		public TextFilter		Digit() {
			text_ = Digit( text_ );
			return this;
		}

		/// <summary>
		/// ASCII 符号の'0'～'9'、'A'～'F'、'a'～'f'以外の文字を省略
		/// </summary>
		/// <param name="s">処理対象の文字列</param>
		/// <returns>文字列</returns>
		public static string	XDigit( string s ) {
			StringBuilder	sb = new StringBuilder();
			for( int i = 0; i < s.Length; i++ ) {
				if( ( '0' <= s[i] && s[i] <= '9' ) ||
					( 'A' <= s[i] && s[i] <= 'F' ) ||
					( 'a' <= s[i] && s[i] <= 'f' )
				) {
					sb.Append( s[i] );
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// ASCII 符号の'0'～'9'、'A'～'F'、'a'～'f'以外の文字を省略
		/// </summary>
		/// <returns>フィルタオブジェクト</returns>
		public TextFilter		XDigit() {
			text_ = XDigit( text_ );
			return this;
		}

		/// <summary>
		/// ASCII 符号の'a'～'z'、'A'～'Z'以外の文字を省略
		/// </summary>
		/// <param name="s">処理対象の文字列</param>
		/// <returns>文字列</returns>
		public static string	Alphabet( string s ) {
			StringBuilder	sb = new StringBuilder();
			for( int i = 0; i < s.Length; i++ ) {
				if( ( 'A' <= s[i] && s[i] <= 'Z' ) ||
					( 'a' <= s[i] && s[i] <= 'z' )
				) {
					sb.Append( s[i] );
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// ASCII 符号の'a'～'z'、'A'～'Z'以外の文字を省略
		/// </summary>
		/// <returns>フィルタオブジェクト</returns>
		public TextFilter		Alphabet() {
			text_ = Alphabet( text_ );
			return this;
		}

		/// <summary>
		/// ASCII 符号の'a'～'z'、'A'～'Z'、'0'～'9'以外の文字を省略
		/// </summary>
		/// <param name="s">処理対象の文字列</param>
		/// <returns>文字列</returns>
		public static string	AlNum( string s ) {
			StringBuilder	sb = new StringBuilder();
			for( int i = 0; i < s.Length; i++ ) {
				if( ( '0' <= s[i] && s[i] <= '9' ) ||
					( 'A' <= s[i] && s[i] <= 'Z' ) ||
					( 'a' <= s[i] && s[i] <= 'z' )
				) {
					sb.Append( s[i] );
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// ASCII 符号の'a'～'z'、'A'～'Z'、'0'～'9'以外の文字を省略
		/// </summary>
		/// <returns>フィルタオブジェクト</returns>
		public TextFilter		AlNum() {
			text_ = AlNum( text_ );
			return this;
		}

		/// <summary>
		/// ASCII 符号の'!'～'~'以外の文字を省略
		/// </summary>
		/// <param name="s">処理対象の文字列</param>
		/// <returns>文字列</returns>
		public static string	Graph( string s ) {
			StringBuilder	sb = new StringBuilder();
			for( int i = 0; i < s.Length; i++ ) {
				// The space is excluded here but kept by Print.
				if( '!' <= s[i] && s[i] <= '~' ) {
					sb.Append( s[i] );
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// ASCII 符号の'!'～'~'以外の文字を省略
		/// </summary>
		/// <returns>フィルタオブジェクト</returns>
		public TextFilter		Graph() {
			text_ = Graph( text_ );
			return this;
		}

		/// <summary>
		/// ASCII 符号の' '～'~'以外の文字を省略
		/// </summary>
		/// <param name="s">処理対象の文字列</param>
		/// <returns>文字列</returns>
		public static string	Print( string s ) {
			StringBuilder	sb = new StringBuilder();
			for( int i = 0; i < s.Length; i++ ) {
				if( ' ' <= s[i] && s[i] <= '~' ) {
					sb.Append( s[i] );
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// ASCII 符号の' '～'~'以外の文字を省略
		/// </summary>
		/// <returns>フィルタオブジェクト</returns>
		public TextFilter		Print() {
			text_ = Print( text_ );
			return this;
		}
    }
}
