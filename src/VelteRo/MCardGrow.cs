/*
 * Holds the growth steps of a single card, parsed from that card's own growth CSV, whose file name
 * is derived from the card ID. Create takes the card ID, loads the matching file and keys each
 * step by grow_id. It records the card ID so that Get can name the right file when it reports a
 * lookup miss. Steps refer to earlier steps through parent, and to a line index through line.
 */
using System.Collections.Generic;

namespace VelteRo
{
    /// <summary>
    /// カード成長データ
    /// </summary>
    public class MCardGrow
    {
        /// <summary>
        /// 成長ライン上でのインデックス
        /// </summary>
        public static class Line
        {
            /// <summary>
            /// Fixed line indices 1 to 3. They are compared against One.line values from the CSV.
            /// </summary>
            public static readonly int IDX1 = 1;
            public static readonly int IDX2 = 2;
            public static readonly int IDX3 = 3;
        }

        /// <summary>
        /// ワンデータ
        /// </summary>
        public class One
        {
            /// <summary>
            /// The parameter is named _line so that it does not clash with the line property, which
            /// holds the growth line read from the row.
            /// </summary>
            public One(CsvLeader csv, int _line)
            {
                grow_id = csv.GetInt(_line, "grow_id");
                parent = csv.GetInt(_line, "parent");
                line = csv.GetInt(_line, "line");
                limitover = csv.GetInt(_line, "limitover");
                money = csv.GetInt(_line, "money");
                dia = csv.GetInt(_line, "dia");
                story = csv.GetInt(_line, "story");
                story_avatar = csv.GetInt(_line, "story_avatar");
                voice = csv.GetInt(_line, "voice");
                recipe = csv.GetInt(_line, "recipe");
                exceed = csv.GetInt(_line, "exceed");
                cost = csv.GetInt(_line, "cost");
                // The three dance-jewel amounts go into a fixed three-slot array: index 0 from the
                // small column, 1 from the medium column and 2 from the large column.
                jewel = new int[3];
                jewel[0] = csv.GetInt(_line, "dance_jewel_small");
                jewel[1] = csv.GetInt(_line, "dance_jewel_medium");
                jewel[2] = csv.GetInt(_line, "dance_jewel_large");
            }

            //　成長ID
            public int grow_id { get; private set; }
            //　前提となる成長ID
            public int parent { get; private set; }
            //　系統
            public int line { get; private set; }
            //　限界突破に必要な枚数
            public int limitover { get; private set; }
            //　所持金必要数
            public int money { get; private set; }
            //　ダイヤ必要数
            public int dia { get; private set; }
            //　キャラストーリー
            public int story { get; private set; }
            //　キャラストーリーアバター
            public int story_avatar { get; private set; }
            //　ボイス
            public int voice { get; private set; }
            //　新しく覚えるレシピ
            public int recipe { get; private set; }
            //　レシピの天井突破
            public int exceed { get; private set; }
            //　職員・キャラLvアップに必要なコスト
            public int cost { get; private set; }
            //　ダンス宝石（[S], [M], [L]）
            public int[] jewel { get; private set; }
        }

        /// <summary>
        /// カードIDごと
        /// </summary>
        public int card_id { get; private set; }

        /// <summary>
        /// パース済データ
        /// </summary>
        public Dictionary<int, One> dict { get; private set; }

        /// <summary>
        /// Creates the empty dictionary here, so the instance is usable as soon as it is
        /// constructed, even before any rows are added.
        /// </summary>
        MCardGrow()
        {
            dict = new Dictionary<int, One>();
        }

        /// <summary>
        /// ファイル内容を解析してデータ作成
        /// </summary>
        public static MCardGrow Create(int _card_id)
        {
            CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.CardGrowCsv(_card_id)));

            MCardGrow res = new MCardGrow();
            for (int i = 0; i < csv.Count(); i++)
            {
                One one = new One(csv, i);
                // Keyed by grow_id; when two rows share an ID, the later row wins.
                res.dict[one.grow_id] = one;
            }
            // Set only after the loop. Get later uses this value to rebuild the file name in its
            // error message.
            res.card_id = _card_id;
            return res;
        }

        /// <summary>
        /// １件データ取得
        /// </summary>
        public One Get(int grow_id)
        {
            // A missing grow_id is reported through Util.Err, naming this card's file, and null is
            // returned.
            if (dict.ContainsKey(grow_id))
            {
                return dict[grow_id];
            }

            Util.Err(string.Format("■grow_id = {0} does not exist in {1}", grow_id, FileName.CardGrowCsv(card_id)));

            return null;
        }
    }
}
