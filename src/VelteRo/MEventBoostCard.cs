/*
 * Holds the rows of the event boost card CSV in file order. Each row has an event id, a card id
 * and six point values. GetBonusRate gives the point for one event, card and limitover level, and
 * a card with no row for the event gets 0.
 */
using System.Collections.Generic;
using System.Linq;

namespace VelteRo {
	public class MEventBoostCard {
		private List<MEventBoostCard.One> list = new List<MEventBoostCard.One>();
		public MEventBoostCard() {
		}
		public static MEventBoostCard Create() {
			CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.eventBoostCardCsv));
			MEventBoostCard mgr = new MEventBoostCard();
			for (int i = 0; i < csv.Count(); i++) {
				mgr.list.Add(new MEventBoostCard.One(csv, i));
			}
			return mgr;
		}
		/// <summary>
		/// Uses the first row that matches both ids. limitover indexes point directly, so it must
		/// be 0 to 5, or the list indexer throws ArgumentOutOfRangeException.
		/// </summary>
		public int GetBonusRate(int event_id, int card_id, int limitover) {
			var ilist = list.Where(s=>s.event_id == event_id && s.card_id == card_id);
			if(0 >= ilist.Count()) {
				return 0;
			}
			return ilist.ElementAt(0).point[limitover];
		}
		public class One {
			public One(CsvLeader csv, int line) {
				event_id = csv.GetInt(line, "event_id");
				card_id = csv.GetInt(line, "card_id");
				point = new List<int>();
				// Reads the columns point_0 through point_5, so point always holds six values.
				for(int index = 0; index <= 5; ++index) {
					point.Add(csv.GetInt(line, string.Format("point_{0}", index)));
				}
			}
			public int event_id { get; private set; }
			public int card_id { get; private set; }
			public List<int> point { get; private set; }
		}
	}
}
