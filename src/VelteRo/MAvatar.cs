/*
 * Loads the avatar CSV into a lookup table keyed by avatar_id, one One record per row, and returns
 * single records by id. Create must run before Get, because dict is only filled there. Type holds
 * the numeric avatar kinds, with MIN and MAX bounding them for loops.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VelteRo
{
    public class MAvatar
    {
        public MAvatar()
        {
        }

        public Dictionary<int, One> dict { get; private set; }

        public static MAvatar Create()
        {
            CsvLeader csvLeader = CsvLeader.Create(Util.LoadCacheFile(FileName.avatarCsv));

            MAvatar ret = new MAvatar();
            ret.dict = new Dictionary<int, One>();
            for (int i = 0; i < csvLeader.Count(); ++i)
            {
                One one = new One(csvLeader, i);
                // This is an indexer assignment, so a later row with the same avatar_id replaces
                // the earlier one instead of throwing.
                ret.dict[one.avatar_id] = one;
            }

            return ret;
        }

        public One Get(int avatar_id)
        {
            if (dict.ContainsKey(avatar_id))
            {
                return dict[avatar_id];
            }
            // A missing id is reported through Util.Err and yields null, so callers must check the
            // result before using it.
            Util.Err(string.Format("■avatar_id = {0} does not exist in {1}", avatar_id, FileName.avatarCsv));
            return null;
        }

        public static class Type
        {
            public static readonly int HAIR = 1;
            public static readonly int FACE = 2;
            public static readonly int TOP = 3;
            public static readonly int BOTTOM = 4;
            public static readonly int EYE = 5;
            /// <summary>
            /// MIN and MAX alias the first and last kinds, so a loop from MIN to MAX inclusive
            /// visits 1 through 5.
            /// </summary>
            public static readonly int MIN = HAIR;
            public static readonly int MAX = EYE;
        }

        public class One
        {
            public One(CsvLeader csv, int line)
            {
                avatar_id = csv.GetInt(line, "avatar_id");
                type = csv.GetInt(line, "type");
                name = csv.GetString(line, "name");
                name2 = csv.GetString(line, "name2");
                lv = csv.GetInt(line, "lv");
                money = csv.GetInt(line, "money");
                is_default = csv.GetBool(line, "is_default");
            }

            public int avatar_id { get; private set; }
            public int type { get; private set; }
            public string name { get; private set; }
            public string name2 { get; private set; }
            public int lv { get; private set; }
            public int money { get; private set; }
            public bool is_default { get; private set; }

            public string Name()
            {
                // Joins the two name columns with no separator; for example, name "A" and name2
                // "B" give "AB".
                return name + name2;
            }
        }
    }
}
