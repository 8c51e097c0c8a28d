/*
 * Maps a card rarity to the ID of the item that card converts into, read from the limit-over CSV.
 * Create fills a private dictionary keyed by rarity. Get returns the row for a rarity, or null
 * after reporting an error.
 */
using System.Collections.Generic;

namespace VelteRo
{
    /// <summary>
    /// カード限界突破対応テーブル
    /// </summary>
    public class MCardLimitOver
    {
        /// <summary>
        /// ワンデータ
        /// </summary>
        public class One
        {
            /// <summary>
            /// Each row holds only the rarity key and the conversion target ID.
            /// </summary>
            public One(CsvLeader csv, int line)
            {
                rarity = csv.GetInt(line, "rarity");
                convert_item_id = csv.GetInt(line, "convert_item_id");
            }

            //　レアリティ
            public int rarity { get; private set; }
            //　職員・ダンサーコードの変換先ID
            public int convert_item_id { get; private set; }
        }
        
        /// <summary>
        /// 各データ
        /// </summary>
        Dictionary<int, One> dict = new Dictionary<int, One>();

        public MCardLimitOver()
        {

        }

        /// <summary>
        /// ファイル内容を解析してデータ作成
        /// </summary>
        public static MCardLimitOver Create()
        {
            CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.cardLimitOverCsv));

            MCardLimitOver res = new MCardLimitOver();
            for (int i = 0; i < csv.Count(); i++)
            {
                One one = new One(csv, i);
                // Rarity is the key, so a repeated rarity keeps only the values from its last row.
                res.dict[one.rarity] = one;
            }

            return res;
        }

        /// <summary>
        /// １件データ取得
        /// </summary>
        public One Get(int rarity)
        {
            // An unknown rarity is reported through Util.Err and produces null.
            if (dict.ContainsKey(rarity))
            {
                return dict[rarity];
            }

            Util.Err(string.Format("■rarity = {0} does not exist in {1}",rarity, FileName.cardLimitOverCsv));

            return null;
        }
    }
}
