/*
 * Loads the shop size table from its cached CSV and answers the required level and money for a
 * given size. Create stores one Table per row keyed by size and records the size of the first row
 * as minSize and of the last row as maxSize. Lv and Money return 0 for any size not in the table.
 */
using System;
using System.Collections.Generic;

namespace VelteRo
{
    public class MShopSize
    {
        public int minSize { get; private set; }
        public int maxSize { get; private set; }

        public MShopSize()
        {
        }

        public static MShopSize Create()
        {
            var csv = CsvLeader.Create(Util.LoadCacheFile(FileName.shopSizeCsv));

            var ss = new MShopSize();
            for (int line = 0; line < csv.Count(); ++line)
            {
                var t = new Table(csv, line);
                // minSize and maxSize come from file order, not from comparing values, so the CSV
                // must list sizes in ascending order for them to be the true bounds; an empty file
                // leaves both at 0.
                if(line == 0)
                {
                    ss.minSize = t.size;
                }
                if((csv.Count() - 1) == line)
                {
                    ss.maxSize = t.size;
                }
                // A repeated size replaces the earlier row's level and money.
                ss.table_[t.size] = t;
            }

            return ss;
        }

        public int Lv(int size)
        {
            if(!table_.ContainsKey(size))
            {
                return 0;
            }
            return table_[size].lv;
        }

        public int Money(int size)
        {
            if(!table_.ContainsKey(size))
            {
                return 0;
            }
            return table_[size].money;
        }

        /// <summary>
        /// Filled only by Create and read by Lv and Money.
        /// </summary>
        private Dictionary<int, Table> table_ = new Dictionary<int, Table>();

        private class Table
        {
            public Table(CsvLeader csv, int line)
            {
                size = csv.GetInt(line, "size");
                lv = csv.GetInt(line, "lv");
                money = csv.GetInt(line, "money");
            }

            public int size { get; private set; }
            public int lv { get; private set; }
            public int money { get; private set; }
        }
    }
}
