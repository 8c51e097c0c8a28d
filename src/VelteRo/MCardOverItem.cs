/*
 * Builds a two-level lookup from the over-item CSV: rarity, then item ID, then the required count.
 * Each CSV row adds one entry, and the inner dictionary for a rarity is created the first time
 * that rarity appears. Get returns the count, or 0 when either key is missing.
 */
using System.Collections.Generic;

namespace VelteRo
{
    /// <summary>
    /// カード限界突破対応テーブル
    /// </summary>
    public class MCardOverItem
    {
        /// <summary>
        /// 各データ
        /// </summary>
        Dictionary<int, Dictionary<int, int>> dict = new Dictionary<int, Dictionary<int, int>>();

        public MCardOverItem()
        {

        }

        /// <summary>
        /// ファイル内容を解析してデータ作成
        /// </summary>
        public static MCardOverItem Create()
        {
            CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.cardOverItemCsv));

            MCardOverItem res = new MCardOverItem();
            // Rows are read by column name without building row objects, because only the three
            // values needed for the nested map are kept.
            for (int i = 0; i < csv.Count(); i++)
            {
                int rarity = csv.GetInt(i, "rarity");
                int item_id = csv.GetInt(i, "item_id");
                int require = csv.GetInt(i, "require");

                // Creates the inner map lazily: rows (3, 10, 2) and (3, 11, 5) both go under
                // rarity 3, giving {10:2, 11:5}.
                if (!res.dict.ContainsKey(rarity))
                {
                    res.dict[rarity] = new Dictionary<int, int>();
                }

                // A repeated (rarity, item_id) pair overwrites the earlier require.
                res.dict[rarity][item_id] = require;
            }
            return res;
        }

        /// <summary>
        /// １件データ取得
        /// </summary>
        public int Get(int rarity, int item_id)
        {
            // Both keys must exist. If either is missing, the error message names only the rarity,
            // and 0 is returned, which callers cannot tell apart from a stored requirement of 0.
            if (dict.ContainsKey(rarity) &&
                dict[rarity].ContainsKey(item_id))
            {
                return dict[rarity][item_id];
            }

            Util.Err(string.Format("■rarity = {0} does not exist in {1}", rarity, FileName.cardOverItemCsv));

            return 0;
        }
    }
}
