/*
 * Loads event shop rows keyed by prize_id and lists one event's goods by ascending price. Each row
 * extends EventRewardOne, fills the shared reward fields from its own columns and adds price,
 * dia_price and trade_max. A repeated prize_id keeps the last row.
 */
using System.Collections.Generic;
using System.Linq;

namespace VelteRo {
	public class MEventShop {
		private MEventShop() {
			dict = new Dictionary<int, One>();
		}
		public Dictionary<int, One> dict { get; private set; }
		public static MEventShop Create() {
			CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.eventShopCsv));
			MEventShop mgr = new MEventShop();
			for (int i = 0; i < csv.Count(); i++) {
				One info = new One(csv, i);
				mgr.dict[info.prize_id] = info;
			}
			return mgr;
		}
		/// <summary>
		/// Returns null and reports through Util.Err when the prize_id is not loaded.
		/// </summary>
		public One Get(int prize_id) {
			if(dict.ContainsKey(prize_id)) {
				return dict[prize_id];
			} else {
				Util.Err(string.Format("■prize_id = {0} does not exist in {1}", prize_id, FileName.eventShopCsv));
				return null;
			}
		}
		public List<One> GetItemList(int event_id) {
			List<One> list = new List<One>();
			// No date filter applies here, so every row of the event is listed. Rows with equal
			// prices keep dictionary enumeration order, because OrderBy is stable.
			var olist = dict.Where(s=>s.Value.event_id == event_id).OrderBy(s=>s.Value.price);
			foreach(var info in olist) {
				list.Add(info.Value);
			}
			return list;
		}
		public class One:EventRewardOne {
			public One(CsvLeader csv, int line):base(csv, line) {
				money = csv.GetInt(line, "money");
				dia = csv.GetInt(line, "dia");
				card_id = csv.GetInt(line, "card_id");
				interior_id = csv.GetInt(line, "interior_id");
				avatar_id = csv.GetInt(line, "avatar_id");
				food_material_id = csv.GetInt(line, "food_material_id");
				food_id = csv.GetInt(line, "food_id");
				recipe_id = csv.GetInt(line, "recipe_id");
				item_id = csv.GetInt(line, "item_id");
				event_story_id = csv.GetInt(line, "event_story_id");
				price = csv.GetInt(line, "price");
				dia_price = csv.GetInt(line, "dia_price");
				trade_max = csv.GetInt(line, "trade_max");
			}
			public int price { get; private set; }
			public int dia_price { get; private set; }
			public int trade_max { get; private set; }
		}
	}
}
