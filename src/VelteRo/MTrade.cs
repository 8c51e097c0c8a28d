/*
 * Loads trade offers keyed by id, each with a dia price and a money amount. It returns one offer
 * by id, or all offers sorted by ascending price_dia.
 */
using System.Collections.Generic;
using System.Linq;

namespace VelteRo {
	public class MTrade {
		private Dictionary<int, One> dict_ = new Dictionary<int, One>();
		private MTrade() {
		}
		public static MTrade Create() {
			CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.tradeCsv));
			MTrade mgr = new MTrade();
			for (int i = 0; i < csv.Count(); i++) {
				One info = new One(csv, i);
				mgr.dict_[info.trade_id] = info;
			}
			return mgr;
		}
		/// <summary>
		/// Builds a new list on each call, so a caller can change the result without touching
		/// dict_. Offers with equal prices keep dictionary enumeration order.
		/// </summary>
		public List<One> GetList() {
			List<One> list = new List<One>();
			var slist = dict_.OrderBy(s=>s.Value.price_dia).ToList();
			foreach(var info in slist) {
				list.Add(info.Value);
			}
			return list;
		}
		/// <summary>
		/// Returns null and reports through Util.Err for an unknown trade_id.
		/// </summary>
		public One Get(int trade_id) {
			if(dict_.ContainsKey(trade_id)) {
				return dict_[trade_id];
			} else {
				Util.Err(string.Format("■icon_id = {0} does not exist in {1}", trade_id, FileName.tradeCsv));
				return null;
			}
		}
		public class One {
			public One(CsvLeader csv, int line) {
				trade_id = csv.GetInt(line, "id");
				price_dia = csv.GetInt(line, "price_dia");
				money = csv.GetInt(line, "money");
			}
			public int trade_id { get; private set; }
			public int price_dia { get; private set; }
			public int money { get; private set; }
		}
	}
}
