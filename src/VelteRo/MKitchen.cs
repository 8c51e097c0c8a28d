/*
 * Loads kitchen stock cost tables from the cached CSV into a dictionary keyed by kitchen_id. Each
 * One reads the columns stock1 through stock9 into a nine-entry list and counts how many of those
 * costs are zero or less. NextStockCost indexes that list by the current stock count, and Get
 * reports an unknown kitchen through Util.Err and returns null.
 */
using System;
using System.Collections.Generic;

namespace VelteRo
{
    public class MKitchen
    {
        public Dictionary<int, One> dict { get; private set; }

        private MKitchen()
        {
            dict = new Dictionary<int, One>();
        }

        public static MKitchen Create()
        {
            var csv = CsvLeader.Create(Util.LoadCacheFile(FileName.kitchenCsv));

            var mk = new MKitchen();
            for (int line = 0; line < csv.Count(); ++line)
            {
                var one = new One(csv, line);
                mk.dict[one.kitchen_id] = one;
            }
            return mk;
        }

		public One Get(int kitchen_id)
		{
			if (dict.ContainsKey(kitchen_id))
			{
				return dict[kitchen_id];
			}

			Util.Err(string.Format("■kitchen_id = {0} does not exist in {1}", kitchen_id, FileName.kitchenCsv));
			return null;
		}

		public class One
		{
			public One(CsvLeader csv, int line)
			{
                kitchen_id = csv.GetInt(line, "kitchen_id");
                stocks = new List<int>();
                defaultStock = 0;
                // Column stockN is stored at index N-1, so stocks always holds exactly nine
                // entries.
                for (int num = 1; num <= 9; ++num)
                {
                    int cost = csv.GetInt(line, "stock" + num);
                    stocks.Add(cost);
                    if (cost <= 0)
                    {
                        // This counts every non-positive cost in the nine columns, not only
                        // leading ones; costs 0, 0, 100, 200 and then positive values give
                        // defaultStock 2.
                        ++defaultStock;
                    }
                }

                create_se = csv.GetString(line, "create_se");
            }

            public int kitchen_id { get; private set; }
            public List<int> stocks { get; private set; }
            public int defaultStock { get; private set; }
            public string create_se { get; private set; }

            public int NextStockCost(int nowStock)
            {
                // Out-of-range input, negative or 9 and above, returns 0 rather than throwing.
                if (nowStock < 0 || stocks.Count <= nowStock)
                {
                    return 0;
                }
                // The cost is the entry at the current count, e.g. nowStock 2 returns the stock3
                // column.
                return stocks[nowStock];
            }
        }
    }
}
