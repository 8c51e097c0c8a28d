/*
 * Splits a script line into pieces, each either one visible character or one command (a markup tag
 * or a line break), and marks every piece with the comma-joined names of the tags open at that
 * point. The constructor parses once. length counts the visible characters, and toText rebuilds
 * the string up to a given count, closing any open tags so a partly shown line keeps matching
 * tags. addValue, delValue and delValueLast maintain the comma lists. Wrapping asks StoryUtil's
 * hyphenation table which characters to keep on a full line and which to move down.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VelteRo
{
	public class ScriptText
	{
		/// <summary>
		/// Parsed pieces in text order; rebuilt from scratch if the parse ends with a tag still
		/// open.
		/// </summary>
		private List<TagText> textGroup_ = new List<TagText>();

		// テキストコンストラクタ
		public ScriptText(string text, int textNum) {
			// textNum is visible characters per line; zero or less turns off automatic breaks.
			// linecnt counts visible characters on the current line. tag holds open tag names and
			// tagBackup their values, both as comma lists.
			int count = 0;
			int linecnt = 0;
			string tag = string.Empty;
			string tagBackup = string.Empty;

			while (count < text.Length)
			{
				// 1文字取得
				string s = text.Substring(count, 1);
				++count;

				// 強制改行
				if (s == "|") {
					// A forced break is stored as a command, so it adds nothing to length().
					textGroup_.Add(new TagText(tag, "\n", true));
					linecnt = 0;
				} else
				// 制御文字
				if (s == "<") {
					// start marks the '<' so the whole tag can be copied out as one command piece
					// once read; a '<' at the very end of the text adds nothing.
					int start = count - 1;

					// 制御文字だった場合
					if (count < text.Length) {
						// 先頭を取得
						string tagTop = text.Substring(count, 1);
						++count;

						// 終了タグ
						if (tagTop == "/") {
							// 最後のスラッシュを飛ばしつつ取得
							string delStr = string.Empty;
							// Reads up to and including '>': for "</color>" delStr becomes
							// "color>" and dst "color".
							while (count < text.Length) {
								string s2 = text.Substring(count, 1);
								delStr = delStr + s2;
								++count;
								if (s2 == ">") { break; }
							}

							// 最後の文字を消した値をタグ一覧から削除
							if (0 < delStr.Length - 1) {
								string dst = delStr.Substring(0, delStr.Length - 1);
								// Closes the name only if it is the innermost open one; otherwise
								// tag is unchanged, though tagBackup is still popped below.
								tag = delValue(tag, dst);
							}
							// "</xxx>"はバックアップからも消す
							tagBackup = delValueLast(tagBackup);
						} else
						// 開始タグ
						{
							// 全タグを取得("color", "val", ">"
							string name = tagTop;
							// For "<color=#FF0000>" this reads "olor=" after the 'c' already
							// taken, so name is "color=" and "color" is pushed onto tag.
							while (count < text.Length) {
								string s2 = text.Substring(count, 1);
								name = name + s2;
								++count;
								if (s2 == "=") { break; }
							}

							// 最後の文字を消した値をタグ一覧に加える
							if (0 < name.Length - 1) {
								string src = name.Substring(0, name.Length - 1);
								tag = addValue(tag, src);
							}

							// ">"を飛ばしつつ取得
							string value = string.Empty;
							// The rest up to '>' is the value, here "#FF0000", pushed onto
							// tagBackup.
							while (count < text.Length) {
								string s2 = text.Substring(count, 1);
								value = value + s2;
								++count;
								if (s2 == ">") { break; }
							}

							// 最後の文字を消した値をタグバックアップに加える
							if (0 < value.Length - 1) {
								string src = value.Substring(0, value.Length - 1);
								tagBackup = addValue(tagBackup, src);
							}
						}

						// 今回取り出した制御文字をリストに加える
						if (0 < count - start) {
							// The piece carries tag as it stands after this tag, so an opening tag
							// is marked with its own name and a closing tag without it.
							string add = text.Substring(start, count - start);
							textGroup_.Add(new TagText(tag, add, true));
						}
					}
				} else {
				// 通常文字
					// 指定文字数を超えていたら改行をはさむ
					if ((0 < textNum) && (textNum <= linecnt))
					{
						// Line is full: if the piece that filled it is flagged bottom, it is
						// replaced by a break and re-added after it, starting the new line at a
						// count of 1.
						TagText last = textGroup_[textGroup_.Count - 1];
						if (StoryUtil.checkJPHyphenationBottom(last.text_)) {
							// 改行を入れて、はみでた文字を追加
							textGroup_[textGroup_.Count - 1] = new TagText(tag, "\n", true);
							linecnt = 0;
							textGroup_.Add(new TagText(last.tag_, last.text_, last.isCommand_));
							linecnt++;
						}
					}
					// 日本語ハイフネーション対応
					if ((0 < textNum) && (textNum <= linecnt) && !StoryUtil.checkJPHyphenationTop(s))
					{
						// A full line gets a break before the current character unless that
						// character is flagged top; then it stays on the full line and linecnt
						// runs past textNum.
						textGroup_.Add(new TagText(tag, "\n", true));
						linecnt = 0;
					}
					textGroup_.Add(new TagText(tag, s, false));
					linecnt++;
				}
			}

			// つけっぱなしだったら
			if ((tag != string.Empty) || (tagBackup != string.Empty)) {
				// A tag was left open, so the parse is discarded and redone treating every
				// character, including '<', '>' and '|', as plain visible text with the same
				// wrapping and no tag names.
				linecnt = 0;
				count = 0;
				tag = string.Empty;
				tagBackup = string.Empty;
				textGroup_.Clear();

				while (count < text.Length)
				{
					// 1文字取得
					string s = text.Substring(count, 1);
					++count;

					// 指定文字数を超えていたら改行をはさむ
					if ((0 < textNum) && (textNum <= linecnt))
					{
						TagText last = textGroup_[textGroup_.Count - 1];
						if (StoryUtil.checkJPHyphenationBottom(last.text_)) {
							// 改行を入れて、はみでた文字を追加
							textGroup_[textGroup_.Count-1] = new TagText(tag, "\n", true);
							textGroup_.Add(new TagText(last.tag_, last.text_, last.isCommand_));
							linecnt = 0;
						}
					}
					// 日本語ハイフネーション対応
					if ((0 < textNum) && (textNum <= linecnt) && !StoryUtil.checkJPHyphenationTop(s))
					{
						textGroup_.Add(new TagText(tag, "\n", true));
						linecnt = 0;
					}
					textGroup_.Add(new TagText(tag, s, false));
					linecnt++;
				}
			}
		}

		// <tag=value>を生成する
		private static string tagStart(string tag, string value)
		{
			if (value != string.Empty) {
				return string.Format("<{0}={1}>", tag, value);
			}
			return string.Format("<{0}>", tag);
		}

		// </tag>を生成する
		private static string tagEnd(string tag)
		{
			return string.Format("</{0}>", tag);
		}

		// tagValue文字列に追加
		private string addValue(string value, string add)
		{
			// "" plus "color" gives "color"; adding "size" then gives "color,size".
			if (value != string.Empty) {
				value += ",";
			}
			value += add;
			return value;
		}

		// tagValue文字列から削除
		private string delValue(string value, string del)
		{
			// 分割する
			string[] values = value.Split(new char[] { ',' });
			if (values.Length <= 0) {
				return value;
			}
			// 削除が違っていたら反映しない
			if (del != values[values.Length - 1]) {
				return value;
			}
			// 結合しなおす
			value = string.Empty;
			for (int i=0; i<values.Length-1; ++i)
			{
				if (value != string.Empty) {
					value += ",";
				}
				value += values[i];
			}
			return value;
		}

		// tagValue文字列から削除
		private string delValueLast(string value)
		{
			// 分割する
			string[] values = value.Split(new char[] { ',' });
			// Drops the last entry whatever it is: "a,b" gives "a"; "" splits into one empty entry
			// and stays "".
			if (values.Length <= 0) { return value; }
			// 結合しなおす
			value = string.Empty;
			for (int i = 0; i < values.Length - 1; ++i)
			{
				if (value != string.Empty) {
					value += ",";
				}
				value += values[i];
			}
			return value;
		}

		/// <summary>
		/// Counts visible characters only; tags and breaks are commands and are skipped.
		/// </summary>
		public int length()
		{
			int result = 0;
			for (int i=0; i<textGroup_.Count; ++i)
			{
				if (!textGroup_[i].isCommand_) {
					result++;
				}
			}
			return result;
		}

		// テキスト全体を取得
		public string toTextAll()
		{
			return toText(length());
		}

		// 先頭からlength文字分を取得
		public string toText(int length)
		{
			// Copies pieces until length visible characters are in, then closes the names open at
			// that character, innermost first. For "<color=#FF0000>ab</color>", toText(1) gives
			// "<color=#FF0000>a</color>". Commands after the last counted character are never
			// copied, so toTextAll also gets its closers from tag_. A length past the total
			// returns every piece.
			if (length <= 0) { return string.Empty; }

			string result = string.Empty;
			int hitcnt = 0;
			for (int i = 0; i < textGroup_.Count; ++i)
			{
				result += textGroup_[i].text_;
				if (!textGroup_[i].isCommand_) {
					hitcnt++;
				}
				if (length <= hitcnt)
				{
					// 途中で切れていた場合最後を閉じるタグをつける
					if (textGroup_[i].tag_ != string.Empty) {
						string[] tags = textGroup_[i].tag_.Split(new char[] { ',' });
						for (int j = tags.Length - 1; 0 <= j; --j)
						{
							result += tagEnd(tags[j]);
						}
					}
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// tag_ is the comma list of names open at this piece; isCommand_ marks tags and breaks,
		/// which length() ignores.
		/// </summary>
		private class TagText
		{
			public string tag_;
			public string text_;
			public bool isCommand_;

			public TagText(string tag, string text, bool command)
			{
				tag_ = tag;
				text_ = text;
				isCommand_ = command;
			}
		}
	}
}
