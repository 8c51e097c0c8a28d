/*
 * Builds a two-level lookup from the login bonus prize CSV: the outer key is loginbonus_id, the
 * inner key is day, and the value is that day's reward row. Create reads both keys straight from
 * the CSV row, because One keeps neither of them. Items returns the whole day map for one bonus
 * and ItemOne returns a single day. Both return null on a miss without calling Util.Err, so an
 * absent bonus or day is treated as a normal result.
 */
using System.Collections.Generic;
using System.Linq;

namespace VelteRo {
	// ==========================================================
	// MLoginBonusPrize
	// ==========================================================
	public class MLoginBonusPrize {
		public Dictionary<int, Dictionary<int, One>> dict { get; private set; }

		MLoginBonusPrize() {
			dict = new Dictionary<int, Dictionary<int, One>>();
		}

		//! create
		public static MLoginBonusPrize Create() {
			// csv
			CsvLeader csv = CsvLeader.Create(
				Util.LoadCacheFile(FileName.loginBonusPrizeCsv));
			MLoginBonusPrize parent = new MLoginBonusPrize();

			// create child
			for (int i = 0; i < csv.Count(); i++) {
				// The keys are read here because One has no loginbonus_id or day property; they
				// live only as dictionary keys.
				int loginbonus_id = csv.GetInt(i, "loginbonus_id");
				int day = csv.GetInt(i, "day");

				One child = new One(csv, i);
				// The inner day map is created lazily, when the first row of each bonus id
				// arrives.
				if (!parent.dict.ContainsKey(loginbonus_id)) {
					// new map
					parent.dict[loginbonus_id] = new Dictionary<int, One>();
				}
				// A repeated (id, day) pair overwrites the earlier one: rows (3,1), (3,2), (3,1)
				// leave dict[3] with two days, and day 1 holds the third row.
				parent.dict[loginbonus_id][day] = child;
			}
			return parent;
		}

		//! loginbonus_idで引っ掛かるAllを返す
		public Dictionary<int, One> Items(int loginbonus_id) {
			if (dict.ContainsKey(loginbonus_id)) {
				// The live inner dictionary is returned, not a copy, so anything the caller
				// changes in it changes the loaded table.
				return dict[loginbonus_id];
			} else {
				return null;
			}
		}

		//! loginbonus_idとdayで単体を返す
		public One ItemOne(int loginbonus_id, int day) {
			// Both levels are checked first, so a bonus id that exists but lacks the day gives
			// null rather than a KeyNotFoundException.
			if (dict.ContainsKey(loginbonus_id) &&
				dict[loginbonus_id].ContainsKey(day)) {
				return dict[loginbonus_id][day];
			} else {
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
				// Each reward field is filled from the column with the same name; bg_id is the
				// only one read as a string.
				chara_card_id      = csv.GetInt(line, "chara_card_id");
				voice_chara_id     = csv.GetInt(line, "voice_chara_id");
				voice_id           = csv.GetInt(line, "voice_id");
				bg_id              = csv.GetString(line, "bg_id");
				event_id	       = csv.GetInt(line, "event_id");
				money		       = csv.GetInt(line, "money");
				dia			       = csv.GetInt(line, "dia");
				item_id		       = csv.GetInt(line, "item_id");
				item_num		   = csv.GetInt(line, "item_num");
				food_id		       = csv.GetInt(line, "food_id");
				food_num		   = csv.GetInt(line, "food_num");
				food_material_id   = csv.GetInt(line, "food_material_id");
				food_material_num  = csv.GetInt(line, "food_material_num");
				interior_id		   = csv.GetInt(line, "interior_id");
				interior_num	   = csv.GetInt(line, "interior_num");
				avatar_id		   = csv.GetInt(line, "avatar_id");
				card_id			   = csv.GetInt(line, "card_id");
				chara_still_id     = csv.GetInt(line, "chara_still_id");
				chara_voice_id     = csv.GetInt(line, "chara_voice_id");
				chara_story_id	   = csv.GetInt(line, "chara_story_id");
			} // One (csv, line)

			public int chara_card_id { get; private set; }
			public int voice_chara_id { get; private set; }
			public int voice_id { get; private set; }
			public string bg_id { get; private set; }
			public int event_id	{ get; private set; }
			public int money { get; private set; }
			public int dia { get; private set; }
			public int item_id { get; private set; }
			public int item_num { get; private set; }
			public int food_id { get; private set; }
			public int food_num { get; private set; }
			public int food_material_id { get; private set; }
			public int food_material_num { get; private set; }
			public int interior_id { get; private set; }
			public int interior_num { get; private set; }
			public int avatar_id { get; private set; }
			public int card_id { get; private set; }
			public int chara_still_id { get; private set; }
			public int chara_voice_id { get; private set; }
			public int chara_story_id { get; private set; }
		} // One
	} // MLoginBonusPrize
} // VelteRo
