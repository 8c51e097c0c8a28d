/*
 * A test screen for InputFilter on one input field. Start looks up the UI, builds the code-based
 * whitelist filter once and applies the current filter type. It also adds the whitelist when the
 * type is Kana, with a label naming the type. The button steps to the next filter type and repeats
 * the same clear-then-apply sequence. Two static factories build whitelist delegates, one from a
 * text resource and one from fixed character ranges. Each returns its input with every disallowed
 * character removed and the rest kept in order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

using Norterix.YT.UI;

namespace Norterix.Test04
{
    public class Manager : MonoBehaviour
    {
        void Start()
        {
            // 部品取得
            canvas_ = GameObject.Find("Canvas").GetComponent<Canvas>();
            letterbox_ = canvas_.transform.Find("Letterbox").GetComponent<RectTransform>();
            inputField_ = letterbox_.transform.Find("InputField").GetComponent<InputField>();
            inputTypeText_ = letterbox_.transform.Find("Text").GetComponent<Text>();
            inputTypeChangeButton_ = letterbox_.transform.Find("Button").GetComponent<Button>();

            // フィルタの初期化
            InputFilter.FilterDelegate whitelistFilter = WhitelistFilterWithCode();
            {
                // 全フィルタを解除してから、inputTextFilterを適用
                inputTypeText_.text = inputTextFilter_.ToString();
                // Per the existing comment, RemoveListener clears earlier filters before
                // AddFilterType applies the new type, so filters from earlier types do not pile up
                // on the field.
                new InputFilter(inputField_)
                    .RemoveListener()
                    .AddFilterType(inputTextFilter_);
                // カナのみの場合は、ホワイトリストフィルタも追加
                if(inputTextFilter_ == InputFilter.FilterType.Kana)
                {
                    // The whitelist is added after the type filter, and only for Kana.
                    InputFilter.AddFilter(inputField_, whitelistFilter);
                }
            }

            // フィルタ切り替え処理
            inputTypeChangeButton_.onClick.AddListener(() => { 
                // Steps through integer values 0 to 7 and maps each back with ValueOfFilterType.
                // Example: 7 becomes (7 + 1) % 8 = 0, wrapping to the first value.
                inputTextFilter_ = InputFilter.ValueOfFilterType(((int)inputTextFilter_ + 1) % 8);

                // 一度、すべてのフィルタを破棄
                inputTypeText_.text = inputTextFilter_.ToString();
                // Repeats the Start sequence exactly, so for a given type the field ends up with
                // the same filters whatever was selected before.
                new InputFilter(inputField_)
                    .RemoveListener()
                    .AddFilterType(inputTextFilter_);
                if(inputTextFilter_ == InputFilter.FilterType.Kana)
                {
                    InputFilter.AddFilter(inputField_, whitelistFilter);
                }
            });

        }

#region 入力文字欄
        private Canvas canvas_;
        private RectTransform letterbox_;
        private InputField inputField_;
        private Text inputTypeText_;
        private Button inputTypeChangeButton_;

        // 入力フィルタ
        private InputFilter.FilterType inputTextFilter_;
#endregion

        // ファイルからホワイトリストフィルタの生成
        static InputFilter.FilterDelegate WhitelistFilterWithFile()
        {
            // Every character of the UTF-8-decoded resource "inputable" becomes allowed, including
            // any line breaks in the file; duplicates collapse in the set. If the resource is
            // missing, Resources.Load returns null and reading bytes throws.
            HashSet<char> whitelist = new HashSet<char>();
            TextAsset textAsset = Resources.Load("inputable") as TextAsset;
            string text = Encoding.UTF8.GetString(textAsset.bytes);
            for(int i = 0 ; i < text.Length ; i++)
            {
                whitelist.Add(text[i]);
            }

            // Keeps characters in their original order and drops each one not in the set; an empty
            // input gives an empty string.
            InputFilter.FilterDelegate filter = new InputFilter.FilterDelegate((string s) => {
                StringBuilder sb = new StringBuilder();
                for(int i = 0 ; i < s.Length ; i++)
                {
                    if(whitelist.Contains(s[i]))
                    {
                        sb.Append(s[i]);
                    }
                }
                return sb.ToString();
            });

            return filter;
        }

        // コードからホワイトリストフィルタの生成
        static InputFilter.FilterDelegate WhitelistFilterWithCode()
        {
            // Each UTF-16 code unit is tested against a fixed list of inclusive ranges and single
            // values; a code unit that matches none is dropped. No range reaches 55296 to 57343,
            // so both halves of a surrogate pair fail and characters outside that single-unit
            // range are removed entirely.
            InputFilter.FilterDelegate filter = new InputFilter.FilterDelegate((string s) => {
                StringBuilder sb = new StringBuilder();
                for(int i = 0 ; i < s.Length ; i++)
                {
                    bool allow = false;
                    char c = s[i];

                    // The first range is the printable ASCII span 32 to 126; the next starts at
                    // 161. Example: in "a\tb" the tab (9) matches nothing, so the result is "ab".
                    if(' ' <= c && c <= '~') { allow = true; }
            		else if(161 <= c && c <= 751) { allow = true; }
            		else if(902 <= c && c <= 906) { allow = true; }
            		else if(c == 908) { allow = true; }
            		else if(910 <= c && c <= 974) { allow = true; }
            		else if(976 <= c && c <= 1299) { allow = true; }
            		else if(1306 <= c && c <= 1309) { allow = true; }
            		else if(1328 <= c && c <= 1366) { allow = true; }
            		else if(1369 <= c && c <= 1375) { allow = true; }
            		else if(1377 <= c && c <= 1415) { allow = true; }
            		else if(1417 <= c && c <= 1418) { allow = true; }
            		else if(8208 <= c && c <= 8231) { allow = true; }
            		else if(8240 <= c && c <= 8265) { allow = true; }
            		else if(c == 8364) { allow = true; }
            		else if(c == 8482) { allow = true; }
            		else if(8544 <= c && c <= 8575) { allow = true; }
            		else if(8592 <= c && c <= 8597) { allow = true; }
            		else if(8640 <= c && c <= 9014) { allow = true; }
            		else if(9312 <= c && c <= 9449) { allow = true; }
            		else if(9472 <= c && c <= 9599) { allow = true; }
            		else if(c == 9621) { allow = true; }
            		else if(9632 <= c && c <= 9633) { allow = true; }
            		else if(9650 <= c && c <= 9651) { allow = true; }
            		else if(9660 <= c && c <= 9661) { allow = true; }
            		else if(9670 <= c && c <= 9671) { allow = true; }
            		else if(c == 9675) { allow = true; }
            		else if(9678 <= c && c <= 9679) { allow = true; }
            		else if(c == 9702) { allow = true; }
            		else if(c == 9711) { allow = true; }
            		else if(9733 <= c && c <= 9734) { allow = true; }
            		else if(c == 9747) { allow = true; }
            		else if(c == 9787) { allow = true; }
            		else if(c == 9792) { allow = true; }
            		else if(c == 9794) { allow = true; }
            		else if(c == 9834) { allow = true; }
            		else if(c == 9839) { allow = true; }
            		else if(11904 <= c && c <= 11905) { allow = true; }
            		else if(11907 <= c && c <= 11920) { allow = true; }
            		else if(11922 <= c && c <= 11950) { allow = true; }
            		else if(11953 <= c && c <= 11956) { allow = true; }
            		else if(11958 <= c && c <= 11959) { allow = true; }
            		else if(11961 <= c && c <= 11967) { allow = true; }
            		else if(11969 <= c && c <= 11972) { allow = true; }
            		else if(c == 11974) { allow = true; }
            		else if(11978 <= c && c <= 11981) { allow = true; }
            		else if(c == 11983) { allow = true; }
            		else if(11985 <= c && c <= 11986) { allow = true; }
            		else if(11990 <= c && c <= 11992) { allow = true; }
            		else if(11997 <= c && c <= 11999) { allow = true; }
            		else if(12002 <= c && c <= 12009) { allow = true; }
            		else if(c == 12011) { allow = true; }
            		else if(c == 12013) { allow = true; }
            		else if(c == 12015) { allow = true; }
            		else if(c == 12018) { allow = true; }
            		else if(12032 <= c && c <= 12245) { allow = true; }
            		else if(12288 <= c && c <= 12291) { allow = true; }
            		else if(12293 <= c && c <= 12319) { allow = true; }
            		else if(12321 <= c && c <= 12341) { allow = true; }
            		else if(12343 <= c && c <= 12347) { allow = true; }
            		else if(c == 12349) { allow = true; }
            		else if(12352 <= c && c <= 12438) { allow = true; }
            		else if(12443 <= c && c <= 12543) { allow = true; }
            		else if(13312 <= c && c <= 19893) { allow = true; }
            		else if(19968 <= c && c <= 40891) { allow = true; }
            		else if(63744 <= c && c <= 64106) { allow = true; }
            		else if(65281 <= c && c <= 65479) { allow = true; }
            		else if(65482 <= c && c <= 65495) { allow = true; }
            		else if(65498 <= c && c <= 65519) { allow = true; }
                    
                    if(allow)
                    {
                        sb.Append(s[i]);
                    }
                }
                return sb.ToString();
            });

            return filter;
        }
    }
}
