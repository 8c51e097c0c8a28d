/*
 * Loads character voice entries from one CSV into a dictionary keyed by chara_voice_id. Each entry
 * ties a character to a numeric voice ID, a display name and a face value. The private constructor
 * creates the dictionary, Create fills it row by row, and Get returns one entry or null.
 */
using System.Collections.Generic;

namespace VelteRo
{
    /// <summary>
    /// キャラボイスマスターデータ
    /// </summary>
    public class MCharaVoice
    {
        /// <summary>
        /// ワンデータ
        /// </summary>
        public class One
        {
            /// <summary>
            /// Reads five columns by header name. voice_id and face are stored as ints.
            /// </summary>
            public One(CsvLeader csv, int line)
            {
                chara_voice_id = csv.GetInt(line, "chara_voice_id");
                chara_id = csv.GetInt(line, "chara_id");
                voice_id = csv.GetInt(line, "voice_id");
                name = csv.GetString(line, "name");
                face = csv.GetInt(line, "face");
            }

            //　キャラボイスID
            public int chara_voice_id { get; private set; }
            //　キャラクターID
            public int chara_id { get; private set; }
            //　CVファイル名
            public int voice_id { get; private set; }
            //　表示名
            public string name { get; private set; }
            //　使用する表情
            public int face { get; private set; }
        }

        /// <summary>
        /// 各データ
        /// </summary>
        public Dictionary<int, One> dict { get; private set; }

        /// <summary>
        /// Private, so instances come only from Create, with the dictionary already created.
        /// </summary>
        MCharaVoice()
        {
            dict = new Dictionary<int, One>();
        }


        /// <summary>
        /// ファイル内容を解析してデータ作成
        /// </summary>
        public static MCharaVoice Create()
        {
            CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.charaVoiceCsv));

            MCharaVoice res = new MCharaVoice();
            for (int i = 0; i < csv.Count(); i++)
            {
                One one = new One(csv, i);
                // Rows that share a chara_voice_id collapse to the last one.
                res.dict[one.chara_voice_id] = one;
            }

            return res;
        }


        /// <summary>
        /// １件データ取得
        /// </summary>
        public One Get(int chara_voice_id)
        {
            // An unknown ID is reported through Util.Err together with the voice file name, and
            // null is returned.
            if (dict.ContainsKey(chara_voice_id))
            {
                return dict[chara_voice_id];
            }

            Util.Err(string.Format("■chara_voice_id = {0} does not exist in {1}", chara_voice_id, FileName.charaVoiceCsv));

            return null;
        }
    }
}
