/*
 * Loads the avatar group CSV into a table keyed by group, and offers lookup by group or the full
 * list ordered by tab_sort. Create fills dict, and both GetAllList and Get read it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VelteRo
{
    public class MAvatarGroup
    {
        public MAvatarGroup()
        {
        }

        public Dictionary<int, One> dict { get; private set; }

        public static MAvatarGroup Create()
        {
            CsvLeader csvLeader = CsvLeader.Create(Util.LoadCacheFile(FileName.avatarGroupCsv));

            MAvatarGroup ret = new MAvatarGroup();
            ret.dict = new Dictionary<int, One>();
            for (int i = 0; i < csvLeader.Count(); ++i)
            {
                One one = new One(csvLeader, i);
                // A repeated group value overwrites the earlier row.
                ret.dict[one.group] = one;
            }

            return ret;
        }

        //並び順でソートしたリストで返す
        public List<One> GetAllList()
        {
            List<KeyValuePair<int, One> > kvpList = new List<KeyValuePair<int, One> >(dict);

            // OrderBy sorts ascending and is stable: groups with tab_sort 2, 1, 1 come out as the
            // two 1s in dictionary enumeration order, followed by the 2.
            System.Linq.IOrderedEnumerable<KeyValuePair<int, One> > enumerable = 
                System.Linq.Enumerable.OrderBy(kvpList, (s) => s.Value.tab_sort);

            // Each call builds a new list, so callers may reorder or edit it without affecting
            // dict.
            List<One> sortedList = new List<One>();
            foreach (var s in enumerable)
            {
                sortedList.Add(s.Value);
            }
            return sortedList;
        }
        public One Get(int group)
        {
            if (dict.ContainsKey(group))
            {
                return dict[group];
            }
            // An unknown group is passed to Util.Err and the method returns null.
            Util.Err(string.Format("■group = {0} does not exist in {1}", group, FileName.avatarGroupCsv));
            return null;
        }

        public class One
        {
            public One(CsvLeader csv, int line)
            {
                group = csv.GetInt(line, "group");
                name = csv.GetString(line, "name");
                tab_sort = csv.GetInt(line, "tab_sort");
                is_image = csv.GetBool(line, "is_image");
            }

            public int group { get; private set; }
            public string name { get; private set; }
            public int tab_sort { get; private set; }
            public bool is_image { get; private set; }
        }
    }
}
