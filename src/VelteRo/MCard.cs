/*
 * Loads the card master table from the cached card CSV into a dictionary keyed by card_id, with
 * one One object per CSV row. Create must run first, because it is the only code shown that
 * assigns dict. After that, Get looks up cards by ID. Each One copies its columns once, in its
 * constructor, and exposes them as read-only properties.
 */
using System.Collections.Generic;

namespace VelteRo
{
    /// <summary>
    /// カードマスターデータ
    /// </summary>
    public class MCard
    {
        /// <summary>
        /// ワンデータ
        /// </summary>
        public class One
        {
            /// <summary>
            /// Reads each column of CSV row `line` by header name and stores it in its property, so
            /// the order of these assignments does not matter.
            /// </summary>
            public One(CsvLeader csv, int line)
            {
                card_id = csv.GetInt(line, "card_id");
                chara_id = csv.GetInt(line, "chara_id");
                is_support = csv.GetBool(line, "is_support");
                avatar_id = csv.GetInt(line, "avatar_id");
                name = csv.GetString(line, "name");
                name2 = csv.GetString(line, "name2");
                rarity = csv.GetInt(line, "rarity");
                max_lv = csv.GetInt(line, "max_lv");
                limit_over_count = csv.GetInt(line, "limit_over_count");
                image_change = csv.GetBool(line, "image_change");
                dance_id = csv.GetInt(line, "dance_id");
                grow_type = csv.GetInt(line, "grow_type");
                dance = csv.GetInt(line, "dance");
                vocal = csv.GetInt(line, "vocal");
                rhythm = csv.GetInt(line, "rhythm");
                skill_name = csv.GetString(line, "skill_name");
                skill_name2 = csv.GetString(line, "skill_name2");
                skill_id = csv.GetInt(line, "skill_id");
                sale_money = csv.GetInt(line, "sale_money");
            }

            //　カードID
            public int card_id { get; private set; }
            //　キャラID
            public int chara_id { get; private set; }
            //　サポートカードフラグ
            public bool is_support { get; private set; }
            //　アバターID
            public int avatar_id { get; private set; }
            //　名前
            public string name { get; private set; }
            //　名前2
            public string name2 { get; private set; }
            //　レアリティ
            public int rarity { get; private set; }
            //　最大レベル
            public int max_lv { get; private set; }
            //　限界突破回数
            public int limit_over_count { get; private set; }
            //　限界突破時画像変化(0-固定,1-切替)
            public bool image_change { get; private set; }
            //　ダンスID
            public int dance_id { get; private set; }
            //　育成種別(limit_overに使用）
            public int grow_type { get; private set; }
            //　ダンス
            public int dance { get; private set; }
            //　ボーカル
            public int vocal { get; private set; }
            //　リズム
            public int rhythm { get; private set; }
            //　スキル名称
            public string skill_name { get; private set; }
            //　スキル名称2
            public string skill_name2 { get; private set; }
            //　スキルID
            public int skill_id { get; private set; }
            //　売却コイン
            public int sale_money { get; private set; }

            /// <summary>
            /// Returns the display name built from both name parts: name "A" and name2 "B" give
            /// "AB".
            /// </summary>
            public string Name()
            {
                return name + name2;
            }
        }

        /// <summary>
        /// パース済データ
        /// </summary>
        public Dictionary<int, One> dict { get; private set; }

        /// <summary>
        /// Leaves dict unset, so an MCard made directly has no table and Get would fail on it;
        /// instances are meant to come from Create.
        /// </summary>
        public MCard()
        {
        }

        /// <summary>
        /// ファイル内容を解析してデータ作成
        /// </summary>
        public static MCard Create()
        {
            // The whole file is read through the cache loader and parsed before any row is turned
            // into a One.
            CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.cardCsv));

            MCard res = new MCard();

            res.dict = new Dictionary<int, One>();
            // Walks the rows from the first to the last, building one One for each row.
            for (int i = 0; i < csv.Count(); i++)
            {
                One one = new One(csv, i);
                // Indexer assignment rather than Add: when two rows share a card_id, the later row
                // silently replaces the earlier one instead of throwing.
                res.dict[one.card_id] = one;
            }

            return res;
        }

        /// <summary>
        /// １件データ取得
        /// </summary>
        public One Get(int card_id)
        {
            // Returns the stored card when the ID is present. Otherwise it reports the missing ID
            // and the file name through Util.Err and returns null, so callers must check for null.
            if (dict.ContainsKey(card_id))
            {
                return dict[card_id];
            }

            Util.Err(string.Format("■card_id = {0} does not exist in {1}", card_id, FileName.cardCsv));

            return null;
        }
    }
}
