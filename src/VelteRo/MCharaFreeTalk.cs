/*
 * Collects each character's talk lines from a separate CSV per character, whose file names are
 * built from chara_id. Create needs the character table to be loaded already, because it walks
 * MasterData's MChara.GetAll. It opens one file per character and stores that character's rows in
 * CSV order. Get filters one character's lines by talk type.
 */
using System.Collections.Generic;
using System.Linq;

namespace VelteRo
{
    /// <summary>
    /// キャラのトークマスター
    /// </summary>
    public class MCharaFreeTalk
    {
        public static class TalkType
        {
            /// <summary>
            /// Talk type value compared against One.type in Get.
            /// </summary>
            public static readonly int FREE_STAFF = 1;
        }
        
        /// <summary>
        /// ワンデータ
        /// </summary>
        public class One
        {
            public One(CsvLeader csv, int line)
            {
                type = csv.GetInt(line, "type");
                // Every occurrence of ConstData.REPLACE_OLD in the text is swapped for
                // ConstData.REPLACE_NEW when the row is loaded, so the stored talk is already
                // converted.
                talk = csv.GetString(line, "talk").Replace(ConstData.REPLACE_OLD, ConstData.REPLACE_NEW);
                second = csv.GetFloat(line, "second");
            }

            //　吹き出し種別
            public int type { get; private set; }
            //　表示テキスト
            public string talk { get; private set; }
            //　表示時間
            public float second { get; private set; }
      }

        Dictionary<int, List<One>> dict = new Dictionary<int, List<One>>();

        public MCharaFreeTalk()
        {
        }

        /// <summary>
        /// ファイル内容を解析してデータ作成
        /// </summary>
        public static MCharaFreeTalk Create()
        {
            MCharaFreeTalk res = new MCharaFreeTalk();

            Dictionary<int, MChara.One> charaList = MasterData.Get().mChara.GetAll();

            foreach (var it in charaList)
            {
                MChara.One c = it.Value;

                // Loads a file for every character in the master, whether or not that character is
                // staff.
                CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.CharaFreeTalkCsv(c.chara_id)));

                List<One> talks = new List<One>();

                for (int i = 0; i < csv.Count(); i++)
                {
                    talks.Add(new One(csv, i));
                }

                // Each character gets a list, which is empty when its file has no rows.
                res.dict[c.chara_id] = talks;
            }

            return res;
        }

        /// <summary>
        /// Returns a new list holding only the lines whose type matches, in file order. For a
        /// chara_id that was not loaded, it reports the expected file name through Util.Err and
        /// returns an empty list, so it never returns null.
        /// </summary>
        public List<One> Get(int chara_id, int type)
        {
            if (dict.ContainsKey(chara_id))
            {
                return dict[chara_id].Where(s => s.type == type).ToList();
            }

            Util.Err(string.Format("■not exist file {0}", FileName.CharaFreeTalkCsv(chara_id)));

            return new List<One>();
        }
    }
}
