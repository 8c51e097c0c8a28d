/*
 * Loads the cutlery table from the cached CSV into a dictionary keyed by cutlery_id. Each row
 * holds a body motion name, a face motion name and an is_model flag. Get logs through Util.Err and
 * returns null for an unknown id.
 */
using System;
using System.Collections.Generic;

namespace VelteRo
{
	public class MFoodCutlery
	{
		private MFoodCutlery()
		{
			dict = new Dictionary<int, One>();
		}

		public Dictionary<int, One> dict {
			get;
			private set;
		}
		
		public static MFoodCutlery	Create()
		{
			CsvLeader			csv = CsvLeader.Create(Util.LoadCacheFile(FileName.foodCutleryCsv));
			MFoodCutlery val    = new MFoodCutlery();
			for (int i = 0; i < csv.Count(); ++i) {
				One o    = new One(csv, i);
				// A repeated cutlery_id overwrites the earlier row, so the last row in the file
				// wins.
				val.dict[o.cutlery_id] = o;
			}
			return val;
		}

		public One Get(int cutlery_id)
		{
			if (dict.ContainsKey(cutlery_id)) {
				return dict[cutlery_id];
			}
			Util.Err(String.Format("■cutlery_id = {0} does not exist in {1}", cutlery_id, FileName.foodCutleryCsv));
			return null;
		}

		public class	One
		{
			public One(CsvLeader csv, int line)
			{
				cutlery_id               = csv.GetInt(line , "cutlery_id");
				motion_name               = csv.GetString(line , "motion_name");
				face_motion_name               = csv.GetString(line , "face_motion_name");
				is_model = csv.GetBool(line , "is_model");
			}
			
			public int				cutlery_id { get; private set; }
			public string				motion_name { get; private set; }
			public string				face_motion_name { get; private set; }
			//モデルアセットの利用する
			public bool					is_model { get; private set; }
		}
	}
}
