/*
 * Loads the food master CSV into a dictionary keyed by food_id. Each row becomes a One that also
 * holds per-level tables whose length comes from food_lv_max in the utility master. One's
 * constructor reads MasterData.Get().mUtility, so that master must be reachable before Create
 * runs. CreateExp and OrderMoney read the same limit again at call time to bound their index.
 * Lookups go through Get by id or GetGroupList by food group, and a repeated food_id keeps the
 * last row.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelteRo
{
	public class MFood
	{
		public class Pair
		{
			public Pair (int _item_id, int _num)
			{
				item_id = _item_id;
				num = _num;
			}

			public int item_id {
				get;
				private set;
			}

			public int num {
				get;
				private set;
			}
		}

		// フード原本
		public class One
		{
			public One (CsvLeader csv, int line)
			{
				food_id = csv.GetInt (line, "food_id"); // フードID
				sort = csv.GetInt (line, "sort"); // ソート用
				name = csv.GetString (line, "name"); // フードの名前
				name2 = csv.GetString (line, "name2"); // フードの名前2
				content = csv.GetString (line, "content"); // 説明文
				cutlery_id = csv.GetInt (line, "cutlery_id"); // 食器
				food_group = new List<int> (); // フードグループ
				// The food_group column may hold several group ids separated by '/'; for example,
				// "3/7" becomes [3, 7], and each piece goes through Util.ParseInt.
				string fg = csv.GetString (line, "food_group");
				string[] fga = fg.Split ('/');
				foreach (var f in fga) {
					food_group.Add (Util.ParseInt (f));
				}
				grow_type = csv.GetInt (line, "grow_type"); // 成長曲線タイプID
				favorite_chara = csv.GetInt (line, "favorite_chara"); // 好きなスタッフ
				parent = csv.GetInt (line, "parent"); // 派生元の料理
				parent_lv = csv.GetInt (line, "parent_lv"); // 派生先のレベル
				limit_lv = csv.GetInt (line, "limit_lv"); // 派生するのに必要なレベル
				// ここから可変

				int lvMax = MasterData.Get ().mUtility.food_lv_max;

				{
					dia_get = new List<int> ();
					// dia_get starts at level 2, so index 0 is Lv2; with a food_lv_max of 10, the
					// columns dia_get_lv2 to dia_get_lv10 give nine entries.
					for (int i = 2; i <= lvMax; i++) {
						dia_get.Add (csv.GetInt (line, string.Format ("dia_get_lv{0}", i))); // ダイヤを獲得
					}
				}
				// 素材の配列
				materials = new List<Pair> ();
				// 素材ループ
				for (int i = 1; i <= 5; i++) {
					int material = csv.GetInt (line, "material" + i); // 素材フードマテリアルのID
					int num = csv.GetInt (line, "num" + i); // 素材の数
					if (0 < material && 0 < num) {
						materials.Add (new Pair (material, num));
					}
				}
				create_time = csv.GetInt (line, "create_time"); // 作成時間
				time_crunch_cost = csv.GetInt (line, "time_crunch_cost"); // 時間短縮コスト
				create_num = csv.GetInt (line, "create_num"); // 最大作成数
				create_money = csv.GetInt (line, "create_money"); // 最大作成数増加
				{
					create_exp = new List<int> ();
					// Unlike dia_get, create_exp begins at Lv1 from the unsuffixed create_exp
					// column, so it holds food_lv_max entries and index lv - 1 is level lv; the
					// money table below uses the same layout.
					create_exp.Add (csv.GetInt (line, "create_exp")); // お料理作成経験値Lv1
					for (int i = 2; i <= lvMax; i++) {
						create_exp.Add (csv.GetInt (line, string.Format ("create_exp_lv{0}", i))); // お料理作成経験値
					}
				}
				{
					money = new List<int> ();
					money.Add (csv.GetInt (line, "money")); // おさい銭Lv1
					for (int i = 2; i <= lvMax; i++) {
						money.Add (csv.GetInt (line, string.Format ("money_lv{0}", i))); // おさい銭
					}
				}
				exp = csv.GetInt (line, "exp");
				event_point = csv.GetInt (line, "event_point");

			}

			// フードID
			public int food_id {
				get;
				private set;
			}
			// ソート用
			public int sort {
				get;
				private set;
			}
			// フードの名前
			public string name {
				get;
				private set;
			}

			// フードの名前2
			public string name2 {
				get;
				private set;
			}
			// 説明文
			public string content {
				get;
				private set;
			}
			// フードグループ
			public List<int> food_group {
				get;
				private set;
			}
			// 食器
			public int cutlery_id {
				get;
				private set;
			}
			// 成長曲線タイプID
			public int grow_type {
				get;
				private set;
			}
			// 好きなスタッフ
			public int favorite_chara {
				get;
				private set;
			}
			// 派生元の料理
			public int parent {
				get;
				private set;
			}
			// 派生先のレベル
			public int parent_lv {
				get;
				private set;
			}
			// 派生するのに必要なレベル
			public int limit_lv {
				get;
				private set;
			}
			// ダイヤを獲得(Lv2から)
			public List<int> dia_get {
				get;
				private set;
			}

			// 素材の配列
			public List<Pair> materials {
				get;
				private set;
			}

			// 作成時間
			public int create_time {
				get;
				private set;
			}
			// 時間短縮コスト
			public int time_crunch_cost {
				get;
				private set;
			}
			// 最大作成数
			public int create_num {
				get;
				private set;
			}
			// 最大作成数増加
			public int create_money {
				get;
				private set;
			}

			// お料理作成経験値(Lv1から)
			List<int> create_exp;

			// おさい銭(Lv1から)
			List<int> money;

			// 獲得経験値
			public int exp {
				get;
				private set;
			}

			// イベントポイント
			public int event_point {
				get;
				private set;
			}

			// 名前合わせ
			public string Name ()
			{
				return this.name + this.name2;
			}

			/// <summary>
			/// Levels outside 1 to food_lv_max return 0 instead of indexing the table; for lv 3 the
			/// value comes from create_exp[2], which was read from create_exp_lv3.
			/// </summary>
			public int CreateExp (int lv)
			{
				int lvMax = MasterData.Get ().mUtility.food_lv_max;
				if (lv < 1 || lvMax < lv) {
					return 0;
				}
				return create_exp [(lv - 1)];
			}

			/// <summary>
			/// Uses the same bounds and lv - 1 indexing as CreateExp, applied to the money table
			/// read from money and money_lvN.
			/// </summary>
			public int OrderMoney (int lv)
			{
				int lvMax = MasterData.Get ().mUtility.food_lv_max;
				if (lv < 1 || lvMax < lv) {
					return 0;
				}
				return money [(lv - 1)];
			}

		}

		private MFood ()
		{
			dict = new Dictionary<int, One> ();
		}

		public Dictionary<int, One> dict {
			get; private set;
		}

		public static MFood Create ()
		{
			CsvLeader csv = CsvLeader.Create (Util.LoadCacheFile (FileName.foodCsv));
			MFood master = new MFood ();
			for (int i = 0; i < csv.Count (); i++) {
				One one = new One (csv, i);
				master.dict [one.food_id] = one;
			}
			return master;
		}

		public One Get (int food_id)
		{
			if (dict.ContainsKey (food_id)) {
				return dict [food_id];
			}
			Util.Err (string.Format ("■food_id = {0} does not exist in {1}", food_id, FileName.foodCsv));
			return null;
		}

		public List<One> GetGroupList (int group_id)
		{
			// The result is not sorted, so foods come out in the dictionary's enumeration order; a
			// food listed under several groups appears in the list for each of them.
			List<KeyValuePair<int, One>> list_pair = new List<KeyValuePair<int, One>> (dict);
			IEnumerable<KeyValuePair<int, One>> sort_list_pair = list_pair.Where (s => s.Value.food_group.Contains (group_id));
			List<One> list = new List<One> ();
			foreach (var one in sort_list_pair) {
				list.Add (one.Value);
			}
			return list;
		}
	}
}
