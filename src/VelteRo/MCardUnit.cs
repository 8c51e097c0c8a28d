/*
 * Loads card-unit definitions, which are named groups of up to three cards that carry a unit
 * skill, keyed by unit_id. Create must run first, because dict is assigned only there. Get looks
 * up a unit by ID. CheckUnit scans every unit and returns the first one whose cards are all
 * present in a given list of card IDs.
 */
using System.Collections.Generic;

namespace VelteRo
{
    /// <summary>
    /// カードユニットマスターデータ
    /// </summary>
    public class MCardUnit
    {
        /// <summary>
        /// ワンデータ
        /// </summary>
        public class One
        {
            public One(CsvLeader csv, int line)
            {
                unit_id = csv.GetInt(line, "unit_id");
                name = csv.GetString(line, "name");
                card_ids = new List<int>();
                // Reads columns card_id1 to card_id3 and keeps only positive IDs, so a row with
                // values 5, 0, 7 produces the list [5, 7].
                for (int i = 1; i <= 3; i++)
                {
                    int id = csv.GetInt(line, "card_id" + i);
                    if (0 < id)
                    {
                        card_ids.Add(id);
                    }
                }
                unit_image = csv.GetBool(line, "unit_image");
                unit_skill_name = csv.GetString(line, "unit_skill_name");
                unit_skill_id = csv.GetInt(line, "unit_skill_id");
            }

            // ユニットID
            public int unit_id { get; private set; }
            // 名前
            public string name { get; private set; }
            // カードID
            public List<int> card_ids { get; private set; }
            // 発動時に画像を変化させるか
            public bool unit_image { get; private set; }
            // ユニットスキル名称
            public string unit_skill_name { get; private set; }
            // ユニットスキルID
            public int unit_skill_id { get; private set; }
        }

        /// <summary>
        /// Remains null until Create assigns it, so Get and CheckUnit require an instance built by
        /// Create.
        /// </summary>
        Dictionary<int, One> dict;

        public MCardUnit()
        {
            
        }

        /// <summary>
        /// ファイル内容を解析してデータ作成
        /// </summary>
        public static MCardUnit Create()
        {
            CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.cardUnitCsv));

            MCardUnit res = new MCardUnit();

            res.dict = new Dictionary<int, One>();
            for (int i = 0; i < csv.Count(); i++)
            {
                One one = new One(csv, i);
                res.dict[one.unit_id] = one;
            }

            return res;
        }

        /// <summary>
        /// １件データ取得
        /// </summary>
        public One Get(int unit_id)
        {
            // An unknown unit_id is reported through Util.Err, and null is returned.
            if (dict.ContainsKey(unit_id))
            {
                return dict[unit_id];
            }

            Util.Err(string.Format("■unit_id = {0} does not exist in {1}", unit_id, FileName.cardUnitCsv));

            return null;
        }

        /// <summary>
        /// 預かるカードのリストから対象キャラのユニットを検索
        /// </summary>
        public One CheckUnit(List<int> deck)
        {
            // Returns the first unit, in dictionary enumeration order, whose cards all appear in
            // deck, so when several units match, that order decides which one is returned. For
            // example, unit cards [5, 7] with deck [7, 5, 9] match, while deck [5, 9] does not. A
            // unit with no positive card IDs matches any deck, including an empty one. Returns
            // null when no unit matches.
            foreach (var it in dict)
            {
                One data = it.Value;
                bool valid = true;
                foreach(var c in data.card_ids)
                {
                    if (!deck.Contains(c))
                    {
                        valid = false;
                        // One missing card rules out the unit, so the remaining cards are not
                        // checked.
                        break;
                    }
                }

                if (valid)
                {
                    return data;
                }
            }

            return null;
        }
    }
}
