/*
 * Loads food orders from the cached CSV into a dictionary keyed by order_id. Each One carries a
 * level range, a client, reward values, per-level affection values and up to four food/quantity
 * pairs. GetOrderList filters orders by level and client, while Get logs through Util.Err and
 * returns null for an unknown id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelteRo
{
	public class MFoodOrder
	{
		private MFoodOrder()
		{
			dict = new Dictionary<int, One>();
		}

		public Dictionary<int, One> dict {
			get;
			private set;
		}

		public static MFoodOrder	Create()
		{
			CsvLeader			csv = CsvLeader.Create(Util.LoadCacheFile(FileName.foodOrderCsv));
			MFoodOrder val    = new MFoodOrder();
			for (int i = 0; i < csv.Count(); ++i) {
				One o    = new One(csv, i);
				val.dict[o.order_id] = o;
			}
			return val;
		}

		public List<KeyValuePair<int, One>> GetOrderList(int lv, int client_id)
		{
			// Both level bounds are inclusive: an order with lv_min 2 and lv_max 4 matches lv 2, 3
			// and 4. The result is unsorted.
			return dict.Where(s => s.Value.lv_min <= lv && lv <= s.Value.lv_max && s.Value.client_id == client_id).ToList(); 
		}

		public One Get(int order_id)
		{
			if (dict.ContainsKey(order_id)) {
				return dict[order_id];
			}
			Util.Err(String.Format("■order_id = {0} does not exist in {1}" , order_id , FileName.foodOrderCsv));
			return null;
		}

		public class Order
		{
			public Order(int _food_id , int _num)
			{
				food_id = _food_id;
				num = _num;
			}
			
			public int				food_id { get; private set; }
			public int				num { get; private set; }
		}

		public class	One
		{
			public One(CsvLeader csv, int line)
			{
				order_id               = csv.GetInt(line , "order_id");
				lv_min = csv.GetInt(line ,"lv_min");
				lv_max = csv.GetInt(line ,"lv_max");
				client_id = csv.GetInt(line ,"client_id");
				sp_money = csv.GetInt(line ,"sp_money");
				sp_exp = csv.GetInt(line ,"sp_exp");

				// Index 0 comes from the plain "affection" column and later indices from
				// affection_lv2 upward. With food_lv_max 3 the list reads affection, affection_lv2
				// and affection_lv3.
				affection = new List<int>();
				affection.Add(csv.GetInt(line , "affection"));
				for( int lv = MasterData.Get().mUtility.food_lv_max , i = 2 ; i <= lv ; ++i ){
					affection.Add(csv.GetInt(line , "affection_lv"+i));
				}

				order    = new List<Order>();
				for(int i = 0; i < 4; ++i) {
					int v = csv.GetInt(line , "food"+(i+1));
					// The first food slot with a non-positive id ends the list, so any slot after
					// a gap is ignored even if it is filled.
					if(v <= 0){
						break;
					}
					int va = csv.GetInt(line , "num"+(i+1));
					order.Add(new Order(v,va));
				}
			}

			public int				order_id { get; private set; }
			public int				lv_min { get; private set; }
			public int				lv_max { get; private set; }
			public int				client_id { get; private set; }
			public int				sp_money { get; private set; }
			public int				sp_exp { get; private set; }
			public List<int>		affection { get; private set; }
			public List<Order>		order { get; private set; }
		}
	}
}
