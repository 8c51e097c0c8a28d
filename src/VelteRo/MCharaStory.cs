/*
 * Loads the character story table from one CSV into a dictionary keyed by chara_story_id, with
 * each story linked to a chara_id and a name. The private constructor creates the dictionary,
 * Create fills it, and Get looks up a single story.
 */
using System.Collections.Generic;

namespace VelteRo
{
    /// <summary>
    /// キャラストーリーマスターデータ
    /// </summary>
    public class MCharaStory
    {
        /// <summary>
        /// ワンデータ
        /// </summary>
        public class One
        {
            /// <summary>
            /// Reads the story ID, the owning character ID and the story name from the row.
            /// </summary>
            public One(CsvLeader csv, int line)
            {
                chara_story_id = csv.GetInt(line, "chara_story_id");
                chara_id = csv.GetInt(line, "chara_id");
                name = csv.GetString(line, "name");
            }

            public int chara_story_id { get; private set; }
            public int chara_id { get; private set; }
            public string name { get; private set; }
        }

        /// <summary>
        /// パース済データ
        /// </summary>
        public Dictionary<int, One> dict { get; private set; }

        /// <summary>
        /// Private, so MCharaStory instances can only be made through Create.
        /// </summary>
        MCharaStory()
        {
            dict = new Dictionary<int, One>();
        }

        /// <summary>
        /// ファイル内容を解析してデータ作成
        /// </summary>
        public static MCharaStory Create()
        {
            CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.charaStoryCsv));

            MCharaStory res = new MCharaStory();
            for (int i = 0; i < csv.Count(); i++)
            {
                One one = new One(csv, i);
                // Keyed by chara_story_id; when IDs repeat, the later row replaces the earlier
                // one.
                res.dict[one.chara_story_id] = one;
            }

            return res;
        }

        /// <summary>
        /// １件データ取得
        /// </summary>
        public One Get(int chara_story_id)
        {
            // When the ID is missing, it reports the ID and file name through Util.Err and returns
            // null.
            if (dict.ContainsKey(chara_story_id))
            {
                return dict[chara_story_id];
            }

            Util.Err(string.Format("■chara_story_id = {0} does not exist in {1}", chara_story_id, FileName.charaStoryCsv));

            return null;
        }
    }
}
