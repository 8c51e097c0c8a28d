/*
 * Holds three gacha tables loaded from CSV. MGachaDetail keys gacha settings by gacha_id.
 * MGachaDrop keys drop rows by prize_id, which comes from the id column, and GetList filters them
 * by gacha_id. MTutorialGachaDrop keeps its rows in file order and adds up their rates in Create
 * into allRate_, which GetRandomCard uses for a weighted pick, so the card is only drawn correctly
 * after Create.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelteRo {
	// ==========================================================
	// MGachaDetail
	// ==========================================================
	public class MGachaDetail {
		public Dictionary<int, One> dict { get; private set; }

		MGachaDetail() {
			dict = new Dictionary<int, One>();
		}

		//! create
		public static MGachaDetail Create() {
			// csv
			CsvLeader csv = CsvLeader.Create(
				Util.LoadCacheFile(FileName.gachaDetailCsv));
			MGachaDetail parent = new MGachaDetail();

			// create child
			for (int i = 0; i < csv.Count(); i++) {
				One child = new One(csv, i);
				// A repeated gacha_id overwrites the earlier row.
				parent.dict[child.gacha_id] = child;
			}

			return parent;
		}

		//! get
		public One Get(int gacha_id) {
			if (dict.ContainsKey(gacha_id)) {
				return dict[gacha_id];
			} else {
				Util.Err(string.Format("■gacha_id = {0} does not exist in {1}",
									   gacha_id, FileName.gachaDetailCsv));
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
				gacha_id  = csv.GetInt(line, "gacha_id");
				info      = csv.GetString(line, "info");
				base_price= csv.GetInt(line, "base_price");
				scenario  = csv.GetBool(line, "scenario");
				critical  = csv.GetBool(line, "critical");
			} // One (csv, line)

			public int   gacha_id { get; private set; }
			public string info { get; private set; }
			public int base_price { get; private set; }
			public bool scenario { get; private set; }
			public bool critical { get; private set; }
		} // One
	} // MGachaDetail

	// ==========================================================
	// MGachaDrop
	// ==========================================================
	public class MGachaDrop {
		public Dictionary<int, One> dict { get; private set; }

		MGachaDrop() {
			dict = new Dictionary<int, One>();
		}

		//! create
		public static MGachaDrop Create() {
			// csv
			CsvLeader csv = CsvLeader.Create(
				Util.LoadCacheFile(FileName.gachaDropCsv));
			MGachaDrop parent = new MGachaDrop();

			// create child
			for (int i = 0; i < csv.Count(); i++) {
				One child = new One(csv, i);
				// Rows are keyed by prize_id, which One reads from the CSV's id column, so a
				// repeated id overwrites the earlier row.
				parent.dict[child.prize_id] = child;
			}

			return parent;
		}

		//! get
		public One Get(int prize_id) {
			if (dict.ContainsKey(prize_id)) {
				return dict[prize_id];
			} else {
				Util.Err(string.Format("■id = {0} does not exist in {1}",
									   prize_id, FileName.gachaDropCsv));
				return null;
			}
		}

		//! gacha_idでフィルタ
		public List<One> GetList(int gacha_id) {
			// Scans every row and keeps those matching gacha_id in ascending prize_id order; no
			// match gives an empty list, with no error.
			var one = from s in dict
					  where s.Value.gacha_id == gacha_id
					  orderby s.Value.prize_id
					  select s;
			
			var list = new List<One>();
			foreach (var i in one) {
				list.Add(i.Value);
			}
			return list;
		}

		// ==========================================================
		// One
		// ==========================================================
		public class One {
			// --------------------------------------------------------
			// constructor: define at company
			// --------------------------------------------------------
			public One(CsvLeader csv, int line) {
				prize_id = csv.GetInt(line, "id");
				gacha_id = csv.GetInt(line, "gacha_id");
				card_id  = csv.GetInt(line, "card_id");
				rate     = csv.GetInt(line, "rate");
				pickup   = csv.GetBool(line, "pickup");
			}

			public int   prize_id { get; private set; }
			public int   gacha_id { get; private set; }
			public int   card_id { get; private set; }
			public int   rate { get; private set; }
			public bool  pickup { get; private set; }
		} // One
	} // MGachaDrop

	// ==========================================================
	// MTutorialGachaDrop
	// ==========================================================
	public class MTutorialGachaDrop {
		public List<One> list { get; private set; }

		/// <summary>
		/// The sum of all row rates, set only by Create; an instance made any other way keeps 0.
		/// </summary>
		private int allRate_ = 0;

		MTutorialGachaDrop() {
			list = new List<One>();
		}

		//! create
		public static MTutorialGachaDrop Create() {
			// csv
			CsvLeader csv = CsvLeader.Create(
				Util.LoadCacheFile(FileName.tutorialGachaDropCsv));
			MTutorialGachaDrop parent = new MTutorialGachaDrop();

			// create child
			for (int i = 0; i < csv.Count(); i++) {
				One child = new One(csv, i);
				parent.list.Add(child);
				// The running total has to cover exactly the rows in list, because GetRandomCard
				// walks that same list.
				parent.allRate_ += child.rate;
			}

			return parent;
		}

		//! ランダム
		public int GetRandomCard () {
			// The draw walks cumulative ranges: with rates 10, 30, 60 and rand 25, the first row
			// fails (25 ≥ 10), rand becomes 15, and the second row matches since 15 < 30.
			int rand = Util.RandInt(0, allRate_-1);
			foreach (var one in list) {
				if (rand < one.rate) {
					return one.card_id;
				}
				rand-= one.rate;
			}
			
			// 0 is returned when the walk ends without a match, as with an empty list.
			return 0;
		}

		// ==========================================================
		// One
		// ==========================================================
		public class One {
			// --------------------------------------------------------
			// constructor: define at company
			// --------------------------------------------------------
			public One(CsvLeader csv, int line) {
				// prize_id comes from the id column, the same column MGachaDrop uses.
				prize_id = csv.GetInt(line, "id");
				card_id  = csv.GetInt(line, "card_id");
				rate     = csv.GetInt(line, "rate");
				pickup   = csv.GetBool(line, "pickup");
			} // One (csv, line)

			public int   prize_id { get; private set; }
			public int   card_id { get; private set; }
			public int   rate { get; private set; }
			public bool  pickup { get; private set; }
		} // One
	} // MTutorialGachaDrop
} // VelteRo
