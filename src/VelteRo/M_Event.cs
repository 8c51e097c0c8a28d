/*
 * MEvent loads the event CSV into a dictionary keyed by event_id, and Get reports a missing id
 * through Util.Err and returns null. Each One turns its three date columns into Date objects when
 * the row is loaded. EventRewardOne is a separate reward row type whose setters are protected, so
 * only the class itself or a derived class can assign them.
 */
using System.Collections.Generic;
using System.Linq;

namespace VelteRo {
	// ==========================================================
	// MEvent
	// ==========================================================
	public class MEvent {
		public Dictionary<int, One> dict { get; private set; }
		
		MEvent() {
			dict = new Dictionary<int, One>();
		}

		//! create
		public static MEvent Create() {
			// csv
			CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.eventCsv));
			MEvent parent = new MEvent();
			
			// create child
			for (int i = 0; i < csv.Count(); i++) {
				One child = new One(csv, i);
				// A repeated event_id overwrites the earlier row.
				parent.dict[child.event_id] = child;
			}
			
			return parent;
		}

		//! get
		public One Get(int event_id) {
			if (dict.ContainsKey(event_id)) {
				return dict[event_id];
			} else {
				Util.Err(string.Format("■event_id = {0} does not exist in {1}",
									   event_id, FileName.eventCsv));
				return null;
			}
		}
		
		// ==========================================================
		// One
		// ==========================================================
		public class One {
			// --------------------------------------------------------
			// constructor: define at company
			// --------------------------------------------------------
			public One(CsvLeader csv, int line) {
				event_id            = csv.GetInt(line, "event_id");
				is_dance            = csv.GetBool(line, "is_dance");
				is_cook             = csv.GetBool(line, "is_cook");
				name                = csv.GetString(line, "name");
				// Each date column is wrapped in a Date when the row is built, so callers get Date
				// values rather than raw strings.
				start_date          = new Date(csv.GetString(line, "start_date"));
				end_date            = new Date(csv.GetString(line, "end_date"));
				trade_end_date      = new Date(csv.GetString(line, "trade_end_date"));
				client_max          = csv.GetInt(line, "client_max");
				client_interval     = csv.GetInt(line, "client_interval");
				normal_event_point  = csv.GetInt(line, "normal_event_point");
				fever_client        = csv.GetInt(line, "fever_client");
				fever_item_id       = csv.GetInt(line, "fever_item_id");
				fever_cost          = csv.GetInt(line, "fever_cost");
			} // One (csv, line)

			public int    event_id { get; private set; }
			public bool   is_dance { get; private set; }
			public bool   is_cook { get; private set; }
			public string name { get; private set; }
			public Date   start_date { get; private set; }
			public Date   end_date { get; private set; }
			public Date   trade_end_date { get; private set; }
			public int    client_max { get; private set; }
			public int    client_interval { get; private set; }
			public int    normal_event_point { get; private set; }
			public int    fever_client { get; private set; }
			public int    fever_item_id { get; private set; }
			public int    fever_cost { get; private set; }
		}
	} // MEvent

	// ==========================================================
	// EventRewardOne
	// ==========================================================
	public class EventRewardOne {
		public int prize_id { get; protected set; }
		public int event_id { get; protected set; }
		public int money { get; protected set; }
		public int dia { get; protected set; }
		public int card_id { get; protected set; }
		public int interior_id { get; protected set; }
		public int avatar_id { get; protected set; }
		public int food_material_id { get; protected set; }
		public int food_id { get; protected set; }
		public int recipe_id { get; protected set; }
		public int item_id { get; protected set; }
		public int item_num { get; protected set; }
		public int event_story_id { get; protected set; }
		
		/// <summary>
		/// Only prize_id and event_id are read here; every other property keeps its default of 0
		/// unless a derived class sets it.
		/// </summary>
		public EventRewardOne(CsvLeader csv, int line) {
			prize_id           = csv.GetInt(line, "prize_id");
			event_id   		   = csv.GetInt(line, "event_id");
		}
	}
}
