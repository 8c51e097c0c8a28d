/*
 * Loads the mission tables. Type and Task are integer constant sets, and One turns the task
 * column's text into a Task constant when a row is loaded. MMission keeps its rows in the private
 * dict_ keyed by mission_id and offers a single lookup, a list in mission_id order, and the
 * children of a mission found through their parent field. MMissionReward groups reward rows into
 * lists per mission_id, and its Get returns an empty list after logging when a mission has no
 * rewards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelteRo {
	// ==========================================================
	// MMission
	// ==========================================================
	public class MMission {
		//------------------------------
		// 自由に変更してもいいクラス
		//   クライアント専用クラスで、他のプレイヤーには絶対に送らないクラス
		//------------------------------
		public static class Type {
			static public readonly int COMMON = 0;
			static public readonly int EVERYDAY = 1;
			static public readonly int BEGINNER = 2;
		}
		
		// ==========================================================
		// Task
		// ==========================================================
		// ※絶対に変更してはダメなクラス！！！！新バージョンで通信エラーが起こる！！！！
		//------------------------------
		// RewardManagerにtaskを追加する ※絶対に変更してはダメなクラス！！！！新バージョンで通信エラーが起こる！！！！
		//------------------------------
		public static class Task {
			/// <summary>
			/// Each constant here has a matching string branch in One's constructor, so a new task
			/// needs both an entry here and a branch there.
			/// </summary>
			static public readonly int Dance_total = 1;	// ダンス：終了
			static public readonly int Kitchen_prepare = 2;	// 調理：終了
			static public readonly int Character_order = 3;	// キャラオーダー：終了
			static public readonly int Jewel_vo_total = 4;	// ダンス：Vo合計
			static public readonly int Jewel_da_total = 5;	// ダンス：Da合計
			static public readonly int Jewel_rh_total = 6;	// ダンス：Rh合計
			static public readonly int Kitchen_buy = 7;	// 調理：材料購入
			static public readonly int Social_friend_request = 8;	// ソーシャル：フレンド発行
			static public readonly int Social_message_send = 9;	// ソーシャル：メッセージ送信
			static public readonly int Gacha_lot = 10;	// ガチャ
			static public readonly int Story_read = 11;	// ストーリーリード
			static public readonly int Avatar_change = 12;	// アバター変更
			static public readonly int Room_change = 13;	// 部屋変更
			static public readonly int Login_login = 14;	// ログインid
		}

		// ==========================================================
		// One
		// ==========================================================
		public class One {
			// --------------------------------------------------------
			// constructor: define at company
			// --------------------------------------------------------
			public One(CsvLeader csv, int line) {
				mission_id = csv.GetInt(line, "mission_id");
				name       = csv.GetString(line, "name");
				text       = csv.GetString(line, "text");

				parent     = csv.GetInt(line, "parent");
				// is_daily is true only when the column value is positive; 0 or a negative value
				// gives false.
				is_daily   = (0 < csv.GetInt(line, "is_daily"));
				type       = csv.GetInt(line, "type");
				{
					// The match is exact and case-sensitive. Text that matches no branch leaves
					// task at 0, which equals no Task constant, since those start at 1.
					string s = csv.GetString(line, "task");
					if ("Dance:total" == s) {
						task = MMission.Task.Dance_total;
					} else if ("Kitchen:prepare" == s) {
						task = MMission.Task.Kitchen_prepare;
					} else if ("Character:order" == s) {
						task = MMission.Task.Character_order;
					} else if ("Jewel:vo_total" == s) {
						task = MMission.Task.Jewel_vo_total;
					} else if ("Jewel:da_total" == s) {
						task = MMission.Task.Jewel_da_total;
					} else if ("Jewel:rh_total" == s) {
						task = MMission.Task.Jewel_rh_total;
					} else if ("Kitchen:buy" == s) {
						task = MMission.Task.Kitchen_buy;
					} else if ("Social:friend_request" == s) {
						task = MMission.Task.Social_friend_request;
					} else if ("Social:message_send" == s) {
						task = MMission.Task.Social_message_send;
					} else if ("Gacha:lot" == s) {
						task = MMission.Task.Gacha_lot;
					} else if ("Story:read" == s) {
						task = MMission.Task.Story_read;
					} else if ("Avatar:change" == s) {
						task = MMission.Task.Avatar_change;
					} else if ("Room:change" == s) {
						task = MMission.Task.Room_change;
					} else if ("Login:login" == s) {
						task = MMission.Task.Login_login;
					}
				}
				count      = csv.GetInt(line, "count");
				target     = csv.GetInt(line, "target");
			} // One (csv, line)

			public int mission_id { get; private set; }
			public string name { get; private set; }
			public string text { get; private set; }
			
			public int parent { get; private set; }
			public bool is_daily { get; private set; }
			public int type { get; private set; }
			public int task { get; private set; }
			public int count { get; private set; }
			public int target { get; private set; }
		}
	
		/// <summary>
		/// Filled only by Create; an instance from the public constructor stays empty.
		/// </summary>
		private Dictionary<int, One> dict_ = new Dictionary<int, One>();
		/// <summary>
		/// Unlike the other tables this constructor is public, so new MMission() gives an empty
		/// table on which every Get reports a missing id.
		/// </summary>
		public MMission() {}
		
		//! create
		static public MMission Create() {
			CsvLeader csv = CsvLeader.Create(
				Util.LoadCacheFile(FileName.missionCsv));
			MMission parent = new MMission();
			for (int i = 0; i < csv.Count(); i++) {
				One child = new One(csv, i);
				// A repeated mission_id overwrites the earlier row.
				parent.dict_[child.mission_id] = child;
			}
			return parent;
		}
		
		//! get
		public One Get(int mission_id) {
			if (dict_.ContainsKey(mission_id)) {
				return dict_[mission_id];
			} else {
				Util.Err(string.Format("■mission_id = {0} does not exist in {1}",
					 mission_id, FileName.missionCsv));
				return null;
			}
		}
		
		//! clear_mission_idの子供ミッション一覧
		public List<int> GetChildMission(int clear_mission_id) {
			// The full list is built in id order and then filtered, so child ids come back in
			// ascending order. If missions 5 and 7 both have parent 3, GetChildMission(3) gives
			// [5, 7]. Rows whose parent is 0 are returned for an argument of 0.
			List<One> all = GetAllList();
			List<int> child = new List<int>();
			foreach (var one in all) {
				if (clear_mission_id == one.parent) {
					child.Add(one.mission_id);
				}
			}
			return child;
		}

		//! 順番通りでリスト化
		public List<One> GetAllList() {
			List<One> list = new List<One>();
			// Sorting by Key orders the rows by mission_id, because the keys are mission ids.
			var one = from s in dict_
					  orderby s.Key
					  select s;
			
			foreach (var i in one) {
				list.Add(i.Value);
			}
			return list;
		}
	}
	// ============================================================
	// MMissionReward
	// ============================================================
	public class MMissionReward {
		public Dictionary<int, List<One>> dict { get; private set; }

		MMissionReward() {
			dict = new Dictionary<int, List<One>>();
		}

		//! create
		public static MMissionReward Create() {
			// csv
			CsvLeader csv = CsvLeader.Create(
				Util.LoadCacheFile(FileName.missionRewardCsv));
			MMissionReward parent = new MMissionReward();

			// create child
			for (int i = 0; i < csv.Count(); i++) {
				// mission_id is read here to serve as the key, and One reads it again for its own
				// property.
				int mission_id = csv.GetInt(i, "mission_id");
				One child = new One(csv, i);
				if (!parent.dict.ContainsKey(mission_id)) {
					parent.dict[mission_id] = new List<One>();
				}
				// Rows are appended in CSV order with no duplicate check, so a mission's rewards
				// keep their file order.
				parent.dict[mission_id].Add(child);
			}
			return parent;
		}

		//! mission_idで引っ掛かるAllを返す
		public List<One> Get(int mission_id) {
			// The live list is returned, so anything added to it by the caller changes the loaded
			// table.
			if (dict.ContainsKey(mission_id)) {
				return dict[mission_id];
			} else {
				// A miss logs the error and returns a new empty list, so callers can loop without
				// a null check, and the table itself is not changed.
				Util.Err(string.Format("■mission_id = {0} does not exist in {1}",
									   mission_id, FileName.missionRewardCsv));
				return new List<One>();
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
				mission_id		  = csv.GetInt(line, "mission_id");
				icon			  = csv.GetInt(line, "icon");
				money		      = csv.GetInt(line, "money");
				dia			      = csv.GetInt(line, "dia");
				item_id		      = csv.GetInt(line, "item_id");
				item_num		  = csv.GetInt(line, "item_num");
				food_id		      = csv.GetInt(line, "food_id");
				food_num		  = csv.GetInt(line, "food_num");
				interior_id		  = csv.GetInt(line, "interior_id");
				interior_num	  = csv.GetInt(line, "interior_num");
				avatar_id		  = csv.GetInt(line, "avatar_id");
				card_id			  = csv.GetInt(line, "card_id");
				chara_still_id    = csv.GetInt(line, "chara_still_id");
				chara_story_id    = csv.GetInt(line, "chara_story_id");
				chara_voice_id    = csv.GetInt(line, "chara_voice_id");
			} // One (csv, line)

			public int mission_id { get; private set; }
			public int icon { get; private set; }
			public int money { get; private set; }
			public int dia { get; private set; }
			public int item_id { get; private set; }
			public int item_num { get; private set; }
			public int food_id { get; private set; }
			public int food_num { get; private set; }
			public int interior_id { get; private set; }
			public int interior_num { get; private set; }
			public int avatar_id { get; private set; }
			public int card_id { get; private set; }
			public int chara_still_id { get; private set; }
			public int chara_story_id { get; private set; }
			public int chara_voice_id { get; private set; }
		} // One
	} // MMissionReward
} // VelteRo
