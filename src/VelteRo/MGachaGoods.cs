/*
 * Loads gacha goods from the cached CSV into a dictionary keyed by goods_id and decides whether an
 * item is on sale for a given date. Create builds one One per row, and a later duplicate id
 * replaces an earlier one. Get reports an unknown id through Util.Err and returns null. IsOpen
 * compares a date against the optional start and end dates parsed by Date.DateOrNull.
 */
using System;
using System.Collections.Generic;

namespace VelteRo
{
    public class MGachaGoods
    {
        public Dictionary<int, One> dict { get; private set; }

        private MGachaGoods()
        {
            dict = new Dictionary<int, One>();
        }

        public static MGachaGoods Create()
        {
            var csv = CsvLeader.Create(Util.LoadCacheFile(FileName.gachaGoodsCsv));

            var mGoods = new MGachaGoods();
            for (int line = 0; line < csv.Count(); ++line)
            {
                var one = new One(csv, line);
                mGoods.dict[one.goods_id] = one;
            }
            return mGoods;
        }

        public One Get(int goods_id)
        {
            if (dict.ContainsKey(goods_id))
            {
                return dict[goods_id];
            }

            Util.Err(string.Format("■id = {0} does not exist in {1}", goods_id, FileName.gachaGoodsCsv));
            return null;
        }

        public class One
        {
            public One(CsvLeader csv, int line)
            {
                // goods_id comes from the CSV column named "id", and price from "price_mc"; the
                // property names differ from the columns.
                goods_id = csv.GetInt(line, "id");
                gacha_id = csv.GetInt(line, "gacha_id");
                name = csv.GetString(line, "name");
                price = csv.GetInt(line, "price_mc");
                lot_count = csv.GetInt(line, "lot_count");
                buy_limit = csv.GetInt(line, "buy_limit");
                // Date.DateOrNull can yield null, and IsOpen treats a null start or end as no
                // limit on that side.
                start_date = Date.DateOrNull(csv.GetString(line, "start_date"));
                end_date = Date.DateOrNull(csv.GetString(line, "end_date"));
            }

            public int goods_id { get; private set; }
            public int gacha_id { get; private set; }
            public string name { get; private set; }
            public int price { get; private set; }
            public int lot_count { get; private set; }
            public int buy_limit { get; private set; }
            public Date start_date { get; private set; }
            public Date end_date { get; private set; }

            /// <summary>
            /// With no argument it checks against a freshly built Date. Both checks use strict
            /// less-than, so a date equal to start_date or end_date is not rejected by them; it
            /// returns false only when the date is before the start or after the end.
            /// </summary>
            public bool IsOpen(Date date = null)
            {
                if (date == null)
                {
                    date = new Date();
                }

                if (start_date != null && date < start_date)
                {
                    return false;
                }

                if (end_date != null && end_date < date)
                {
                    return false;
                }

                return true;
            }
        }
    }
}
