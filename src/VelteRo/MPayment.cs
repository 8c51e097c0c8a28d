/*
 * Loads purchase product rows keyed by the string id column and looks them up by that id. Each row
 * holds product_id and product_id_ios, a dia amount, a price, a priority, an optional date window,
 * and the n and buy_limit columns.
 */
using System.Collections.Generic;
using System.Linq;

namespace VelteRo {
	public class MPayment {
		/// <summary>
		/// Filled only by Create. A repeated id keeps the last row.
		/// </summary>
		private Dictionary<string, One> dict_ = new Dictionary<string, One>();
		private MPayment() {
		}
		public static MPayment Create() {
			CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.paymentCsv));
			MPayment mgr = new MPayment();
			for (int i = 0; i < csv.Count(); i++) {
				One info = new One(csv, i);
				mgr.dict_[info.payment_id] = info;
			}
			return mgr;
		}
		/// <summary>
		/// Returns null and reports through Util.Err when the id is not loaded. A null payment_id
		/// makes ContainsKey throw ArgumentNullException.
		/// </summary>
		public One Get(string payment_id) {
			if(dict_.ContainsKey(payment_id)) {
				return dict_[payment_id];
			} else {
				Util.Err(string.Format("■id = {0} does not exist in {1}", payment_id, FileName.paymentCsv));
				return null;
			}
		}
		public class One {
			public One(CsvLeader csv, int line) {
				payment_id = csv.GetString(line, "id");
				product_id = csv.GetString(line, "product_id");
				product_id_ios = csv.GetString(line, "product_id_ios");
				name = csv.GetString(line, "name");
				dia = csv.GetInt(line, "dia");
				price = csv.GetInt(line, "price");
				priority = csv.GetInt(line, "priority");
				// Both dates go through Date.DateOrNull, so either end of the window may be null.
				start_date = Date.DateOrNull(csv.GetString(line, "start_date"));
				end_date = Date.DateOrNull(csv.GetString(line, "end_date"));
				n = csv.GetInt(line, "n");
				buy_limit = csv.GetInt(line, "buy_limit");
			}
			public string payment_id { get; private set; }
			public string product_id { get; private set; }
			public string product_id_ios { get; private set; }
			public string name { get; private set; }
			public int dia { get; private set; }
			public int price { get; private set; }
			public int priority { get; private set; }
			public Date start_date { get; private set; }
			public Date end_date { get; private set; }
			public int n { get; private set; }
			public int buy_limit { get; private set; }
		}
	}
}
