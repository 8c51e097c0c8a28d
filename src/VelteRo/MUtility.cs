/*
 * Holds the utility CSV as a flat map from first-column text to second-column text, and exposes
 * each setting as a typed property that looks up its key on every access. Create parses the file
 * by hand: it drops the header line, skips lines starting with //, and skips lines that are short
 * or have no key. A missing key reads as 0 for numeric settings and as the empty string for text
 * settings.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace VelteRo
{
    public class MUtility
    {
        /// <summary>
        /// Raw text values keyed by the first CSV column; conversion to int or float happens only
        /// when a property is read.
        /// </summary>
        private Dictionary<string, string> values_;

        public MUtility()
        {
        }

        public static MUtility Create()
        {
            byte[] data = Util.LoadCacheFile(FileName.utilityCsv);
            string csvText = Util.BytesToUTF8(data);
            // Removing carriage returns first lets files with either CRLF or LF line endings split
            // cleanly on LF.
            string[] lines = csvText.Replace("\r", string.Empty).Split('\n');

            if (lines.Length <= 0)
            {
                return null;
            }
            MUtility ret = new MUtility();
            ret.values_ = new Dictionary<string, string>();
            // 1行目はヘッダなので無視.
            for (int i = 1; i < lines.Length; ++i)
            {
                // Only lines whose very first characters are // are skipped; an indented // line
                // is parsed like data.
                if (lines[i].StartsWith("//"))
                {
                    // コメントアウトがついていたら無視.
                    continue;
                }

                // The split breaks on every comma and honours no quoting, so a value cannot
                // contain a comma and any columns after the second are ignored. Nothing is
                // trimmed, so spaces stay part of keys and values.
                string[] lineElements = lines[i].Split(',');
                // Blank lines, including the one left after a trailing newline, split into a
                // single empty field and are dropped here.
                if (lineElements.Length < 2 || string.Empty == lineElements[0])
                {
                    continue;
                }
                // A duplicate key keeps the value from the last line; for example, "fever_time,30"
                // stores the text "30" under "fever_time".
                ret.values_[lineElements[0]] = lineElements[1];
            }

            return ret;
        }

        /// ストーリー解放レベル（次のストーリーが解放されるレベル）.
        public int next_story_lv
        {
            // Like every property here, this reads the map again on each access, so values are not
            // cached.
            get
            {
                return GetInt("next_story_lv");
            }
        }

        /// ショップ拡張解放レベル（次のショップサイズ拡張が開放されるレベル）.
        public int next_shop_lv
        {
            // A missing row also gives 0, so a value of 0 cannot be told apart from an absent key.
            get
            {
                return GetInt("next_shop_lv");
            }
        }

        /// デフォルト移動速度.
        public float move_default
        {
            // Float settings go through Util.ParseFloat and read 0 when their key is absent.
            get
            {
                return GetFloat("move_default");
            }
        }

        /// デフォルト行動時間.
        public float move_action
        {
            get
            {
                return GetFloat("move_action");
            }
        }

        /// 調理移動速度.
        public float move_cook
        {
            get
            {
                return GetFloat("move_cook");
            }
        }

        /// フィーバー中移動速度.
        public float move_fever
        {
            get
            {
                return GetFloat("move_fever");
            }
        }

        public float move_walkout
        {
            get
            {
                return GetFloat("move_walkout");
            }
        }

        public int area_wall_height
        {
            get
            {
                return GetInt("area_wall_height");
            }
        }

        /// <summary>
        /// Text settings are returned exactly as stored, with no trimming, and are empty when the
        /// key is missing.
        /// </summary>
        public string replace_user_name
        {
            get
            {
                return GetString("replace_user_name");
            }
        }

        /// ステージの床サイズ.
        public int stage_size_x
        {
            // The x and z sizes are independent keys, so a missing one reads as 0 on its own.
            get
            {
                return GetInt("stage_size_x");
            }
        }
        public int stage_size_z
        {
            get
            {
                return GetInt("stage_size_z");
            }
        }

        public int food_history_max
        {
            get
            {
                return GetInt("food_history_max");
            }
        }

        /// インテリアの商品カテゴリ順番（インデックス）.
        public int interior_category
        {
            get
            {
                return GetInt("interior_category");
            }
        }

        /// 調理担当のスタッフタイプ.
        public int kitchen_staff
        {
            get
            {
                return GetInt("kitchen_staff");
            }
        }

        /// 同時に保管可能な料理数.
        public int max_kitchen_stock
        {
            get
            {
                return GetInt("max_kitchen_stock");
            }
        }

        /// ダイヤのアイコンID.
        public int dia_icon
        {
            get
            {
                return GetInt("dia_icon");
            }
        }

        /// お金のアイコンID.
        public int money_icon
        {
            get
            {
                return GetInt("money_icon");
            }
        }

        /// ガチャチケットアイコンID.
        public int gacha_ticket_icon
        {
            get
            {
                return GetInt("gacha_ticket_icon");
            }
        }

        /// <summary>
        /// The four cook_tab keys are separate integers, and nothing here checks that they differ
        /// from one another.
        /// </summary>
        public int cook_tab_all
        {
            get
            {
                return GetInt("cook_tab_all");
            }
        }

        public int cook_tab_enough
        {
            get
            {
                return GetInt("cook_tab_enough");
            }
        }

        public int cook_tab_history
        {
            get
            {
                return GetInt("cook_tab_history");
            }
        }

        public int cook_tab_fav
        {
            get
            {
                return GetInt("cook_tab_fav");
            }
        }

        /// <summary>
        /// Both order times are parsed with Util.ParseFloat rather than the integer parser.
        /// </summary>
        public float order_complete_time
        {
            get
            {
                return GetFloat("order_complete_time");
            }
        }

        public float order_cancel_time
        {
            get
            {
                return GetFloat("order_cancel_time");
            }
        }

        /// <summary>
        /// An absent key makes this 0, which callers see the same way as a configured maximum of
        /// zero.
        /// </summary>
        public int card_deck_max
        {
            get
            {
                return GetInt("card_deck_max");
            }
        }

        /// カード上限突破で限界突破したときに上昇するレベル.
        public int card_limit_over_add_lv
        {
            get
            {
                return GetInt("card_limit_over_add_lv");
            }
        }

        /// 踊っている状態の場合、次の客がくる最小時間.
        public float client_dance_come_min
        {
            // The min and max keys are read separately, and nothing here keeps min at or below
            // max.
            get
            {
                return GetFloat("client_dance_come_min");
            }
        }

        /// 踊っている状態の場合、次の客がくる最大時間.
        public float client_dance_come_max
        {
            get
            {
                return GetFloat("client_dance_come_max");
            }
        }

        /// 踊った後、次の客が来る最小時間.
        public float client_normal_come_min
        {
            // This follows the same pairing as the dance timings: two independent float keys.
            get
            {
                return GetFloat("client_normal_come_min");
            }
        }

        /// 踊った後、次の客が来る最大時間.
        public float client_normal_come_max
        {
            get
            {
                return GetFloat("client_normal_come_max");
            }
        }

        /// デフォルトで選んでいる材料タブ.
        public int default_food_tab
        {
            get
            {
                return GetInt("default_food_tab");
            }
        }

        /// デフォルトで選んでいるインテリアタブ.
        public int default_interior_tab
        {
            get
            {
                return GetInt("default_interior_tab");
            }
        }

        /// デフォルトで選んでいるアバタータブ.
        public int default_avatar_tab
        {
            get
            {
                return GetInt("default_avatar_tab");
            }
        }

        /// <summary>
        /// GetJewelIcon chooses among these three jewel icon ids by size.
        /// </summary>
        public int jewel_icon_small
        {
            get
            {
                return GetInt("jewel_icon_small");
            }
        }

        public int jewel_icon_medium
        {
            get
            {
                return GetInt("jewel_icon_medium");
            }
        }

        public int jewel_icon_large
        {
            get
            {
                return GetInt("jewel_icon_large");
            }
        }

        public int client_wait_icon_user
        {
            get
            {
                return GetInt("client_wait_icon_user");
            }
        }

        public int story_icon
        {
            get
            {
                return GetInt("story_icon");
            }
        }

        public int voice_icon
        {
            get
            {
                return GetInt("voice_icon");
            }
        }

        /// <summary>
        /// The count and the interval are read as integers, unlike the float client come times.
        /// </summary>
        public int client_dance_support_count
        {
            get
            {
                return GetInt("client_dance_support_count");
            }
        }

        public int client_dance_support_interval
        {
            get
            {
                return GetInt("client_dance_support_interval");
            }
        }

        public int client_dance_max
        {
            get
            {
                return GetInt("client_dance_max");
            }
        }

        /// ガチャでダイヤを表記するときの単位.
        public string dia_unit_text
        {
            // Unit texts are raw strings from the file, so they cannot include a comma.
            get
            {
                return GetString("dia_unit_text");
            }
        }

        public string money_unit_text
        {
            get
            {
                return GetString("money_unit_text");
            }
        }

        public string jewel_unit_text
        {
            get
            {
                return GetString("jewel_unit_text");
            }
        }

        /// <summary>
        /// Integer settings go through Util.ParseInt; a row such as "fever_time,30" passes it the
        /// text "30".
        /// </summary>
        public int fever_time
        {
            get
            {
                return GetInt("fever_time");
            }
        }

        public int fever_item_id
        {
            get
            {
                return GetInt("fever_item_id");
            }
        }

        public int fever_cost
        {
            get
            {
                return GetInt("fever_cost");
            }
        }

        public int food_lv_max
        {
            get
            {
                return GetInt("food_lv_max");
            }
        }

        public int client_coming_soon
        {
            get
            {
                return GetInt("client_coming_soon");
            }
        }

        /// <summary>
        /// These limits read 0 when their key is missing.
        /// </summary>
        public int food_max
        {
            get
            {
                return GetInt("food_max");
            }
        }

        public int food_material_max
        {
            get
            {
                return GetInt("food_material_max");
            }
        }

        public int money_max
        {
            get
            {
                return GetInt("money_max");
            }
        }

        public int dia_max
        {
            get
            {
                return GetInt("dia_max");
            }
        }

        public int dance_interval
        {
            get
            {
                return GetInt("dance_interval");
            }
        }

        /// <summary>
        /// Like the stage sizes, the kitchen sizes come as separate x and z keys.
        /// </summary>
        public int kitchen_size_x
        {
            get
            {
                return GetInt("kitchen_size_x");
            }
        }

        public int kitchen_size_z
        {
            get
            {
                return GetInt("kitchen_size_z");
            }
        }

        /// <summary>
        /// This shares its name with MInit.kitchen_wall_id but reads the utility file's own key, so
        /// the two values can differ.
        /// </summary>
        public int kitchen_wall_id
        {
            get
            {
                return GetInt("kitchen_wall_id");
            }
        }

        public int kitchen_floor_id
        {
            get
            {
                return GetInt("kitchen_floor_id");
            }
        }

        public int shop_bg
        {
            get
            {
                return GetInt("shop_bg");
            }
        }

        /// 客から飯が提供されるまでにプレイヤーが感想を言うまでの待ち時間.
        public string client_user_eat_wait
        {
            // Returned as the raw string, with no numeric parsing.
            get
            {
                return GetString("client_user_eat_wait");
            }
        }
        /// 客から飯が提供されるまでにプレイヤーが感想を言うまでの待ち時間の表情.
        public string client_user_eat_wait_face
        {
            get
            {
                return GetString("client_user_eat_wait_face");
            }
        }
        /// 料理開始～食事後の待機時間までのプレイヤーの発言.
        public string client_user_eat_start
        {
            get
            {
                return GetString("client_user_eat_start");
            }
        }
        /// 料理開始～食事後の待機時間までのプレイヤーの発言の表情.
        public string client_user_eat_start_face
        {
            get
            {
                return GetString("client_user_eat_start_face");
            }
        }
        public string client_user_eat_reaction
        {
            get
            {
                return GetString("client_user_eat_reaction");
            }
        }
        /// 満足度毎の客のセリフの添字.
        public string client_user_eat_reaction_face
        {
            get
            {
            return GetString("client_user_eat_reaction_face");
            }
        }
        // チュートリアルで送られるギフトのストーリー
        public int tutorial_gift_story
        {
            // The three tutorial story settings are integers read like the others, and are 0 when
            // absent.
            get
            {
                return GetInt("tutorial_gift_story");
            }
        }

        // チュートリアルでミッションパネル開放時のストーリー
        public int tutorial_mission_story
        {
            get
            {
                return GetInt("tutorial_mission_story");
            }
        }

        // チュートリアルでアバターボタン開放時のストーリー
        public int tutorial_avatar_story
        {
            get
            {
                return GetInt("tutorial_avatar_story");
            }
        }

        /// <summary>
        /// The ContainsKey check means a missing key yields 0 without calling Util.ParseInt, while
        /// a present key is parsed again on every call.
        /// </summary>
        private int GetInt(string key)
        {
            if (!values_.ContainsKey(key)) { return 0; }
            return Util.ParseInt(values_[key]);
        }
        /// <summary>
        /// Uses the same lookup as GetInt but parses with Util.ParseFloat.
        /// </summary>
        private float GetFloat(string key)
        {
            if (!values_.ContainsKey(key)) { return 0; }
            return Util.ParseFloat(values_[key]);
        }
        /// <summary>
        /// A missing text setting reads as string.Empty rather than null, so callers can use the
        /// result directly.
        /// </summary>
        private string GetString(string key)
        {
            if (!values_.ContainsKey(key)) { return string.Empty; }
            return values_[key];
        }

        /// <summary>
        /// Maps size 1, 2 and 3 to the small, medium and large jewel icon ids; any other size, such
        /// as 0 or 4, returns 0.
        /// </summary>
        public int GetJewelIcon(int size)
        {
            if (size == 1)
            {
                return jewel_icon_small;
            }
            else if (size == 2)
            {
                return jewel_icon_medium;
            }
            else if (size == 3)
            {
                return jewel_icon_large;
            }
            return 0;
        }
    }
}
