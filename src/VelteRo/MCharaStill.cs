/*
 * Loads the character still-image table keyed by chara_still_id. Get looks up one entry.
 * GetFromStoryID scans every entry to collect those tied to a story ID. The dictionary is created
 * in the private constructor, and Create fills it from a single CSV.
 */
using System.Collections.Generic;
using System.Linq;

namespace VelteRo
{
    /// <summary>
    /// キャラ静止画マスターデータ
    /// </summary>
    public class MCharaStill
    {
        /// <summary>
        /// ワンデータ
        /// </summary>
        public class One
        {
            /// <summary>
            /// Each row links a still to a character and a story, and gives a display name and an
            /// image file name.
            /// </summary>
            public One(CsvLeader csv, int line)
            {
                chara_still_id = csv.GetInt(line, "chara_still_id");
                chara_id = csv.GetInt(line, "chara_id");
                story_id = csv.GetInt(line, "story_id");
                name = csv.GetString(line, "name");
                file_name = csv.GetString(line, "file_name");
            }

            public int chara_still_id { get; private set; }
            public int chara_id { get; private set; }
            public int story_id { get; private set; }
            public string name { get; private set; }
            public string file_name { get; private set; }
        }

        /// <summary>
        /// パース済データ
        /// </summary>
        public Dictionary<int, One> dict { get; private set; }

        /// <summary>
        /// Private, so instances come only from Create; the dictionary exists from construction
        /// onward.
        /// </summary>
        MCharaStill()
        {
            dict = new Dictionary<int, One>();
        }

        /// <summary>
        /// ファイル内容を解析してデータ作成
        /// </summary>
        public static MCharaStill Create()
        {
            CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.charaStillCsv));

            MCharaStill res = new MCharaStill();
            for (int i = 0; i < csv.Count(); i++)
            {
                One one = new One(csv, i);
                // A repeated chara_still_id keeps its last row.
                res.dict[one.chara_still_id] = one;
            }

            return res;
        }

        /// <summary>
        /// １件データ取得
        /// </summary>
        public One Get(int chara_still_id)
        {
            // An unknown ID is reported through Util.Err, and null is returned.
            if (dict.ContainsKey(chara_still_id))
            {
                return dict[chara_still_id];
            }

            Util.Err(string.Format("■chara_still_id = {0} does not exist in {1}", chara_still_id, FileName.charaStillCsv));

            return null;
        }

        /// <summary>
        /// StoryIDからキャラ静止画のデータを取得
        /// </summary>
        public List<One> GetFromStoryID(int story_id)
        {
            // A linear scan over all stills; results follow dictionary enumeration order and are
            // not sorted. When nothing matches, an empty list is returned.
            var wdata = from s in dict where (s.Value.story_id == story_id) select s; // story_idが一致するものだけ抜き出す

            List<One> res = new List<One>();
            foreach (var data in wdata.ToList())
            {
                res.Add(data.Value);
            }
            return res;
        }
    }
}
