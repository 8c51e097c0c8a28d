/*
 * Loads the character master table into a dictionary keyed by chara_id. It offers lookup by ID,
 * the whole table, and several filtered lists. The filtered lists select rows by is_target and/or
 * a positive staff_type, and return them as new lists sorted by ascending chara_id. KitchenChara
 * finds a character whose staff_type equals StaffType.KITCHEN. Create must have filled the table
 * before any query returns data. Other tables, such as the free-talk table, read this one through
 * GetAll.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VelteRo
{
    /// <summary>
    /// キャラマスターデータ
    /// </summary>
    public class MChara
    {
        /// <summary>
        /// ワンデータ
        /// </summary>
        public class One
        {
            /// <summary>
            /// Stores every column of the row, including three float values used to position and
            /// scale the profile emote.
            /// </summary>
            public One(CsvLeader csv, int line)
            {
                chara_id = csv.GetInt(line, "chara_id");
                name = csv.GetString(line, "name");
                name_en = csv.GetString(line, "name_en");
                voice = csv.GetString(line, "voice");
                default_avatar = csv.GetInt(line, "default_avatar");
                is_target = csv.GetBool(line, "is_target");
                staff_type = csv.GetInt(line, "staff_type");
                jewel_type = csv.GetInt(line, "jewel_type");
                profile1 = csv.GetString(line, "profile1");
                profile2 = csv.GetString(line, "profile2");
                profile3 = csv.GetString(line, "profile3");
                height = csv.GetInt(line, "height");
                birthday = csv.GetString(line, "birthday");
                blood_type = csv.GetString(line, "blood_type");
                skill = csv.GetString(line, "skill");
                prof_emote = csv.GetInt(line, "prof_emote");
                emote_x = csv.GetFloat(line, "emote_x");
                emote_y = csv.GetFloat(line, "emote_y");
                emote_scale = csv.GetFloat(line, "emote_scale");
            }

            //　キャラID
            public int chara_id { get; private set; }
            //　表示名
            public string name { get; private set; }
            //　表示名(英語)
            public string name_en { get; private set; }
            //　CVテキスト
            public string voice { get; private set; }
            //　デフォルトアバター
            public int default_avatar { get; private set; }
            //　解禁対象フラグ
            public bool is_target { get; private set; }
            //　職員種別
            public int staff_type { get; private set; }
            //　宝石の種類別
            public int jewel_type { get; private set; }
            //　キャラクターカード引き取りプロフィール１
            public string profile1 { get; private set; }
            //　キャラクターカード引き取りプロフィール２
            public string profile2 { get; private set; }
            //　キャラクターカード引き取りプロフィール３
            public string profile3 { get; private set; }
            //　身長
            public int height { get; private set; }
            //　誕生日
            public string birthday { get; private set; }
            //　血液型
            public string blood_type { get; private set; }
            //　スキルテキスト
            public string skill { get; private set; }
            //　プロフ表示でのエモート
            public int prof_emote { get; private set; }
            //　プロフ表示でのエモートX座標
            public float emote_x { get; private set; }
            //　プロフ表示でのエモートY座標
            public float emote_y { get; private set; }
            //　プロフ表示でのエモートサイズ
            public float emote_scale { get; private set; }
        }

        /// <summary>
        /// 　職員の種別
        /// </summary>
        public static class StaffType
        {
            /// <summary>
            /// Staff type codes. Any value above NONE counts as staff in the staff lists, so both
            /// NORMAL and KITCHEN are included there.
            /// </summary>
            public static readonly int NONE = 0;
            public static readonly int NORMAL = 1;
            public static readonly int KITCHEN = 2;
        }

        /// <summary>
        /// Initialized where it is declared, so the queries return empty results on an instance
        /// that Create has not filled.
        /// </summary>
        Dictionary<int, One> dict = new Dictionary<int, One>();


        /// <summary>
        /// ファイル内容を解析してデータ作成
        /// </summary>
        public static MChara Create()
        {
            CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.charaCsv));

            MChara res = new MChara();
            for (int i = 0; i < csv.Count(); i++)
            {
                One one = new One(csv, i);
                // A repeated chara_id keeps only its last row.
                res.dict[one.chara_id] = one;
            }

            return res;
        }


        /// <summary>
        /// １件データ取得
        /// </summary>
        public One Get(int chara_id)
        {
            // An unknown ID is reported through Util.Err, and null is returned.
            if (dict.ContainsKey(chara_id))
            {
                return dict[chara_id];
            }

            Util.Err(string.Format("■chara_id = {0} does not exist in {1}", chara_id, FileName.charaCsv));

            return null;
        }

        /// <summary>
        /// 全件取得　
        /// </summary>
        public Dictionary<int, One> GetAll()
        {
            // Returns the internal dictionary itself rather than a copy, so any change a caller
            // makes to it alters this table.
            return dict;
        }

        /// <summary>
        /// 全件取得(禁止ID分)
        /// </summary>
        public List<One> GetTargetList()
        {
            // Despite the summary, this keeps only rows with is_target true; the result is a new
            // list sorted by chara_id.
            var wdata = from s in dict where s.Value.is_target select s; //　キャラクターの解禁可能IDだけ抜き出す
            var odata = wdata.OrderBy(s => s.Value.chara_id); // chara_idで並べ替え

            List<One> res = new List<One>();
            foreach (var data in odata)
            {
                res.Add(data.Value);
            }
            return res;
        }

        /// <summary>
        /// 全件取得(禁止ID以外)
        /// </summary>
        public List<One> GetWithoutTargetList()
        {
            // The complement of GetTargetList: rows with is_target false, sorted by chara_id.
            var wdata = from s in dict where (!s.Value.is_target) select s; // キャラクターの解禁対象外IDだけ抜き出す
            var odata = wdata.OrderBy(s => s.Value.chara_id);// chara_idで並べ替え

            List<One> res = new List<One>();
            foreach (var data in odata)
            {
                res.Add(data.Value);
            }
            return res;
        }

        /// <summary>
        /// 職員のみ全件取得
        /// </summary>
        public List<One> GetStaffList()
        {
            // Keeps rows with staff_type above 0, so rows marked NONE and any zero or negative
            // values are left out.
            var wdata = from s in dict where 0 < s.Value.staff_type select s;
            var odata = wdata.OrderBy(s => s.Value.chara_id);

            List<One> res = new List<One>();
            foreach (var data in odata)
            {
                res.Add(data.Value);
            }

            return res;
        }

        /// <summary>
        /// 職員のみ全件取得-ただし禁止ID以外
        /// </summary>
        public List<One> GetStaffWithoutTargetList()
        {
            // Both conditions must hold: the row is staff (staff_type above 0) and is not a
            // target. Rows are sorted by chara_id like the other lists.
            var wdata = from s in dict where (0 < s.Value.staff_type) && (!s.Value.is_target) select s;
            var odata = wdata.OrderBy(s => s.Value.chara_id);

            List<One> res = new List<One>();
            foreach (var data in odata)
            {
                res.Add(data.Value);
            }

            return res;
        }

        /// <summary>
        /// 厨房師
        /// </summary>
        public int KitchenChara()
        {
            // Returns the chara_id of the first kitchen-type character found in dictionary
            // enumeration order, or 0 when there is none.
            foreach (var data in dict)
            {
                if (StaffType.KITCHEN == data.Value.staff_type)
                {
                    return data.Value.chara_id;
                }
            }
            return 0;
        }

    }
}
