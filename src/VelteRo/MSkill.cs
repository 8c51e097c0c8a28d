/*
 * Holds skill rows in a list, one per skill_id and level. Each skill's display text is built by
 * filling its text format string with values from the row and with names looked up in the food,
 * food-group and food-material masters. Get scans the list for the first row matching both
 * skill_id and lv. SkillFactorText and SkillFactorTexts both start from the same formatted string
 * and treat '|' as a break marker, either removing it or splitting on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelteRo
{
	public class MSkill
	{
		public class One
		{
			// これが原本
			public One (CsvLeader csv, int line)
			{
				skill_id = csv.GetInt (line, "skill_id"); // ID
				lv = csv.GetInt (line, "lv"); // レベル
				text = csv.GetString (line, "text"); // 効果文
				food_id = csv.GetInt (line, "food_id"); // フードID
				food_group_id = csv.GetInt (line, "food_group_id"); // フードグループID
				money = csv.GetInt (line, "money"); // 所持小判
				money_rate = csv.GetFloat (line, "money_rate"); // 所持小判アップ補正
				exp = csv.GetInt (line, "exp"); // 獲得経験値
				exp_rate = csv.GetFloat (line, "exp_rate"); // 獲得経験値アップ補正
				jewel_num = csv.GetInt (line, "jewel_num"); // 獲得リズム数
				dance_jewel_rate = csv.GetFloat (line, "dance_jewel_rate"); // 踊獲得リズムアップ補正
				vocal_jewel_rate = csv.GetFloat (line, "vocal_jewel_rate"); // 歌獲得リズムアップ補正
				rhythm_jewel_rate = csv.GetFloat (line, "rhythm_jewel_rate"); // 曲獲得リズムアップ補正
				dance_jewel_m_rate = csv.GetFloat (line, "dance_jewel_m_rate"); // 踊フィーバーアップ補正
				dance_jewel_l_rate = csv.GetFloat (line, "dance_jewel_l_rate"); // 踊終盤フィーバーアップ補正
				vocal_jewel_m_rate = csv.GetFloat (line, "vocal_jewel_m_rate"); // 歌フィーバーアップ補正
				vocal_jewel_l_rate = csv.GetFloat (line, "vocal_jewel_l_rate"); // 歌終盤フィーバーアップ補正
				rhythm_jewel_m_rate = csv.GetFloat (line, "rhythm_jewel_m_rate"); // 曲フィーバーアップ補正
				rhythm_jewel_l_rate = csv.GetFloat (line, "rhythm_jewel_l_rate"); // 曲終盤フィーバーアップ補正
				quick_food_material_id = csv.GetInt (line, "quick_food_material_id"); // クイック対象フードマテリアルID
				quick_second = csv.GetInt (line, "quick_second"); // クイック(味覚の花)
				quick_second_rate = csv.GetFloat (line, "quick_second_rate"); // クイック(味覚の花)アップ補正
			}

			// スキルID
			public int skill_id {
				get;
				private set;
			}

			// レベル
			public int lv {
				get;
				private set;
			}

			// 効果文
			public string text {
				get;
				private set;
			}

			// フードID
			public int food_id {
				get;
				private set;
			}

			// フードグループID
			public int food_group_id {
				get;
				private set;
			}

			// 所持小判
			public int money {
				get;
				private set;
			}

			// 所持小判アップ補正
			public float money_rate {
				get;
				private set;
			}

			// 獲得経験値
			public int exp {
				get;
				private set;
			}

			// 獲得経験値アップ補正
			public float exp_rate {
				get;
				private set;
			}

			// 獲得リズム数
			public int jewel_num {
				get;
				private set;
			}

			// 踊獲得リズムアップ補正
			public float dance_jewel_rate {
				get;
				private set;
			}

			// 歌獲得リズムアップ補正
			public float vocal_jewel_rate {
				get;
				private set;
			}

			// 曲獲得リズムアップ補正
			public float rhythm_jewel_rate {
				get;
				private set;
			}

			// 踊フィーバーアップ補正
			public float dance_jewel_m_rate {
				get;
				private set;
			}

			// 踊終盤フィーバーアップ補正
			public float dance_jewel_l_rate {
				get;
				private set;
			}

			// 歌フィーバーアップ補正
			public float vocal_jewel_m_rate {
				get;
				private set;
			}

			// 歌終盤フィーバーアップ補正
			public float vocal_jewel_l_rate {
				get;
				private set;
			}

			// 曲フィーバーアップ補正
			public float rhythm_jewel_m_rate {
				get;
				private set;
			}

			// 曲終盤フィーバーアップ補正
			public float rhythm_jewel_l_rate {
				get;
				private set;
			}

			// クイック対象フードマテリアルID
			public int quick_food_material_id {
				get;
				private set;
			}

			// クイック(味覚の花)
			public int quick_second {
				get;
				private set;
			}

			// クイック(味覚の花)アップ補正
			public float quick_second_rate {
				get;
				private set;
			}
			
			public string SkillFactorText ()
			{
				// Removing every '|' gives one continuous line; for example, "A|B" becomes "AB".
				return SkillFactorTextBase().Replace("|", string.Empty);
			}
			
			public List<string> SkillFactorTexts ()
			{
				// Splitting keeps empty pieces, so "A|B" gives ["A", "B"] and an empty formatted
				// text gives a list holding one empty string.
				return new List<string>(SkillFactorTextBase().Split(new char[] {'|'}));
			}

			/// <summary>
			/// Branches are tried in priority order: a positive food_id wins over food_group_id,
			/// and the rhythm and quick fields are tried only when both are zero. Within a branch,
			/// only the first positive field is inserted, so a row with both money and exp set
			/// shows money. If a looked-up entry is null or no field in the chosen branch is
			/// positive, the result is string.Empty, with no fallback to another branch.
			/// </summary>
			string SkillFactorTextBase ()
			{
				if (0 < food_id) {
					MFood.One food = MasterData.Get ().mFood.Get (food_id);
					if (food != null) {
						if (0 < money) {
							// Here text receives the food name as {0} and the chosen number as
							// {1}; string.Format throws if text refers to a higher index.
							return string.Format (text, food.name, this.money);
						} else if (0.0f < money_rate) {
							return string.Format (text, food.name, this.money_rate);
						} else if (0 < exp) {
							return string.Format (text, food.name, this.exp);
						} else if (0.0f < exp_rate) {
							return string.Format (text, food.name, this.exp_rate);
						}
					}
				} else if (0 < food_group_id) {
					MFoodGroup.One foodgroup = MasterData.Get ().mFoodGroup.Get (food_group_id);
					if (foodgroup != null) {
						if (0 < money) {
							return string.Format (text, foodgroup.name, this.money);
						} else if (0.0f < money_rate) {
							return string.Format (text, foodgroup.name, this.money_rate);
						} else if (0 < exp) {
							return string.Format (text, foodgroup.name, this.exp);
						} else if (0.0f < exp_rate) {
							return string.Format (text, foodgroup.name, this.exp_rate);
						}
					}
				} else {
					// Without a food or group, text gets a single argument, so it may use only
					// {0}.
					if (0 < jewel_num) {
						return string.Format (text, jewel_num);
					} else if (0 < dance_jewel_rate) {
						return string.Format (text, dance_jewel_rate);
					} else if (0 < vocal_jewel_rate) {
						return string.Format (text, vocal_jewel_rate);
					} else if (0 < rhythm_jewel_rate) {
						return string.Format (text, rhythm_jewel_rate);
					} else if (0 < dance_jewel_m_rate) {
						return string.Format (text, dance_jewel_m_rate);
					} else if (0 < dance_jewel_l_rate) {
						return string.Format (text, dance_jewel_l_rate);
					} else if (0 < vocal_jewel_m_rate) {
						return string.Format (text, vocal_jewel_m_rate);
					} else if (0 < vocal_jewel_l_rate) {
						return string.Format (text, vocal_jewel_l_rate);
					} else if (0 < rhythm_jewel_m_rate) {
						return string.Format (text, rhythm_jewel_m_rate);
					} else if (0 < rhythm_jewel_l_rate) {
						return string.Format (text, rhythm_jewel_l_rate);
					} else if (0 < quick_food_material_id) {
						MFoodMaterial.One fm = MasterData.Get ().mFoodMaterial.Get (quick_food_material_id);
						if (fm != null) {
							if (0 < quick_second) {
								// Splits the seconds into hours, minutes and seconds using
								// Date.HOUR and Date.MINUTE; if those are 3600 and 60, a value of
								// 3725 gives 1, 2 and 5.
								int hour = quick_second / Date.HOUR;
								int minute = (quick_second % Date.HOUR) / Date.MINUTE;
								int second = quick_second % Date.MINUTE;
								// Zero parts are skipped, and parts after the leading one are
								// padded to two digits. With those lengths, 3725 reads 1時間02分05秒
								// and 3605 reads 1時間05秒.
								if (0 < hour) {
									string time = string.Format ("{0}時間", hour);
									if (0 < minute) {
										time = string.Format ("{0}{1:00}分", time, minute);
									}
									if (0 < second) {
										time = string.Format ("{0}{1:00}秒", time, second);
									}
									return string.Format (text, fm.name, time);
								} else if (0 < minute) {
									string time = string.Format ("{0}分", minute);
									if (0 < second) {
										time = string.Format ("{0}{1:00}秒", time, second);
									}
									return string.Format (text, fm.name, time);
								} else {
									// Under a minute, only the seconds are shown, unpadded; for
									// example, 45 gives 45秒.
									return string.Format (text, fm.name, string.Format ("{0}秒", second));
								}
							} else if (0 < quick_second_rate) {
								return string.Format (text, fm.name, quick_second_rate);
							}
						}
					}
				}
				return string.Empty;
			}
		}

		private MSkill ()
		{
		}

		/// <summary>
		/// Rows stay in CSV order in a list rather than a dictionary, since a row is identified by
		/// the pair of skill_id and lv.
		/// </summary>
		List<One> list = new List<One> ();

		public static MSkill Create ()
		{
			CsvLeader csv = CsvLeader.Create (Util.LoadCacheFile (FileName.skillCsv));
			MSkill master = new MSkill ();
			for (int i = 0; i < csv.Count (); i++) {
				master.list.Add (new One (csv, i));
			}
			return master;
		}

		public One Get (int skill_id, int lv)
		{
			// Each call is a linear scan over every row, and if the CSV repeats a skill_id and lv
			// pair, the first row wins. When nothing matches, the pair is logged through Util.Err
			// and null is returned.
			List<One> onelist = list.Where (s => s.skill_id == skill_id && s.lv == lv).ToList ();
			if (onelist.Count <= 0) {
				Util.Err (string.Format ("■skill_id = {0} && lv = {1} does not exist in {2}", skill_id, lv, FileName.skillCsv));
				return null;
			}
			return onelist [0];
		}
	}
}
