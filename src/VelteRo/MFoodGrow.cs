/*
 * Maps each grow_type to a table of counts needed to reach levels 2 through food_lv_max, and
 * converts between a count and a level. An unknown grow type gives level 1 and a required count of
 * 0.
 */
using System;
using System.Collections.Generic;
 
namespace VelteRo
{
    // フード成長テーブル
	public class MFoodGrow
	{
		private Dictionary<int, One> growTable = new Dictionary<int, One> ();

		public MFoodGrow ()
		{

		}

		public static MFoodGrow Create ()
		{
			CsvLeader csv = CsvLeader.Create (Util.LoadCacheFile (FileName.foodGrowCsv));
			MFoodGrow master = new MFoodGrow ();

			for (int i = 0; i < csv.Count (); i++) {
				int grow_type = csv.GetInt (i, "grow_type");
				One one = new One (csv, i);
				master.growTable [grow_type] = one;
			}

			return master;
		}

		public int GetLv (int grow_type, int count)
		{
			if (growTable.ContainsKey (grow_type)) {
				return growTable [grow_type].GetLv (count);
			} else {
				return 1;
			}
		}

		public int GetLvCount (int grow_type, int lv)
		{
			if (growTable.ContainsKey (grow_type)) {
				return growTable [grow_type].GetLvCount (lv);
			} else {
				return 0;
			}
		}

		private class One
		{
			private int[] lvCount;

			public One (CsvLeader csv, int index)
			{
				int lvMax = MasterData.Get ().mUtility.food_lv_max;
				lvCount = new int[lvMax - 1];
				for (int i = 0; i < lvMax - 1; i++) {
					lvCount [i] = csv.GetInt (index, "lv" + (i + 2));
				}
			}

			public int GetLv (int count)
			{
				int lvMax = MasterData.Get ().mUtility.food_lv_max;
				// Scans from the top level down and returns the first level whose threshold the
				// count reaches. For example, with thresholds 10, 30, 60 and 100 for Lv2 to Lv5, a
				// count of 45 gives Lv3 and a count below 10 gives 1.
				for (int i = lvMax; 1 < i; i--) {
					if (lvCount [i - 2] <= count) {
						return i;
					}
				}

				return 1;
			}

			public int GetLvCount (int lv)
			{
				int lvMax = MasterData.Get ().mUtility.food_lv_max;
				// Level 1 has no stored threshold, so it returns 0, as does any level above
				// food_lv_max.
				if (lv < 2 || lvMax < lv) {
					return 0;
				} else {
					return lvCount [lv - 2];
				}
			}
		}
	}

}
