/*
 * Loads the item master CSV into a dictionary keyed by item_id. While loading, it records which
 * item id serves as the limit-break item for each of three rarity values. Get looks items up by id
 * and returns null after logging when the id is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelteRo
{
	public class MItem
	{
		public class One
		{
			public One (CsvLeader csv, int line)
			{
				item_id = csv.GetInt (line, "item_id"); // アイテムID
				category = csv.GetInt (line, "category"); // カテゴリ
				name = csv.GetString (line, "name"); // 名前
				name2 = csv.GetString (line, "name2"); // 名前2
				info = csv.GetString (line, "info"); // 説明文
				value1 = csv.GetInt (line, "value1"); // 汎用値
			}

			// アイテムID
			public int item_id {
				get;
				private set;
			}

			// カテゴリ
			public int category {
				get;
				private set;
			}

			// 名前
			public string name {
				get;
				private set;
			}

			// 名前2
			public string name2 {
				get;
				private set;
			}

			// 説明文
			public string info {
				get;
				private set;
			}

			// 汎用値(限界突破アイテムではレアリティ)
			public int value1 {
				get;
				private set;
			}

			// 名前合わせ
			public string Name ()
			{
				return this.name + this.name2;
			}
		}

		private MItem ()
		{
			dict = new Dictionary<int, One> ();
		}

		public Dictionary<int, One> dict {
			get; private set;
		}
		public int limitoverItemR {
			get; private set;
		}
		public int limitoverItemSR {
			get; private set;
		}
		public int limitoverItemSSR {
			get; private set;
		}

		public static MItem Create ()
		{
			CsvLeader csv = CsvLeader.Create (Util.LoadCacheFile (FileName.itemCsv));
			MItem master = new MItem ();
			for (int i = 0; i < csv.Count (); i++) {
				One one = new One (csv, i);
				master.dict [one.item_id] = one;
				// Only category 1 rows set these properties, with value1 of 1, 2 and 3 feeding the
				// R, SR and SSR properties. If several rows share a value1, the last one wins, and
				// a rarity with no matching row leaves its property at 0.
				if (one.category == 1) {
					if (one.value1 == 1) {
						master.limitoverItemR = one.item_id;
					} else if (one.value1 == 2) {
						master.limitoverItemSR = one.item_id;
					} else if (one.value1 == 3) {
						master.limitoverItemSSR = one.item_id;
					}
				}
			}
			return master;
		}

		public One Get (int item_id)
		{
			if (dict.ContainsKey (item_id)) {
				return dict [item_id];
			}
			Util.Err (string.Format ("■item_id = {0} does not exist in {1}", item_id, FileName.itemCsv));
			return null;
		}
	}
}
