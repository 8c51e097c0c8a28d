/*
 * Groups the rows of its CSV by payment_id and returns the whole group for one id. Each row gives
 * a money amount, a dia amount and a card_id, and rows keep file order within a group.
 */
using System.Collections.Generic;
using System.Linq;

namespace VelteRo {
	public class MPaymentOmake {
		private Dictionary<string, List<One>> dict_ = new Dictionary<string, List<One>>();
		private MPaymentOmake() {
		}
		public static MPaymentOmake Create() {
			CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.paymentOmakeCsv));
			MPaymentOmake mgr = new MPaymentOmake();
			for (int i = 0; i < csv.Count(); i++) {
				One info = new One(csv, i);
				// Creates the list the first time a payment_id is seen.
				if(!mgr.dict_.ContainsKey(info.payment_id)) {
					mgr.dict_[info.payment_id] = new List<One>();
				}
				mgr.dict_[info.payment_id].Add(info);
			}
			return mgr;
		}
		public List<One> Get(string payment_id) {
			// A null or empty id returns null without reporting an error, and this check keeps a
			// null key away from ContainsKey, which throws on null. An unknown id is reported
			// through Util.Err.
			if(string.IsNullOrEmpty(payment_id)) {
				return null;
			}
			if(dict_.ContainsKey(payment_id)) {
				// Returns the stored list itself, so any change a caller makes to it shows in
				// later calls.
				return dict_[payment_id];
			} else {
				Util.Err(string.Format("■payment_id = {0} does not exist in {1}", payment_id, FileName.paymentOmakeCsv));
				return null;
			}
		}
		public class One {
			public One(CsvLeader csv, int line) {
				payment_id = csv.GetString(line, "payment_id");
				money = csv.GetInt(line, "money");
				dia = csv.GetInt(line, "dia");
				card_id = csv.GetInt(line, "card_id");
			}
			public string payment_id { get; private set; }
			public int money { get; private set; }
			public int dia { get; private set; }
			public int card_id { get; private set; }
		}
	}
}
