/*
 * Loads the character model table from the cached CSV into a dictionary keyed by avatar_id, with
 * one One per row, and serves lookups by that id. Instances come only from Create, because the
 * constructor is private. Get logs through Util.Err and returns null for an unknown id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelteRo
{
	public class MCharaModel
	{
		private MCharaModel()
		{
			dict = new Dictionary<int, One>();
		}

		public Dictionary<int, One>	dict {
			get;
			private set;
		}

		public static MCharaModel	Create()
		{
			CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.charaModelCsv));
			MCharaModel val    = new MCharaModel();
			for (int i = 0; i < csv.Count(); ++i) {
				One o    = new One(csv, i);
				// Assigning by index instead of calling Add means a repeated avatar_id overwrites
				// the earlier row, so the last row in the file wins.
				val.dict[o.avatar_id] = o;
			}
			return val;
		}

		public One Get(int avatar_id)
		{
			if (dict.ContainsKey(avatar_id)) {
				return dict[avatar_id];
			}
			Util.Err(String.Format("■avatar_id = {0} does not exist in {1}" , avatar_id , FileName.charaModelCsv));
			return null;
		}
		
		public class	One
		{
			public One(CsvLeader csv, int line)
			{
				avatar_id = csv.GetInt(line ,"avatar_id");
				chara_id = csv.GetInt(line ,"chara_id");
				body_id = csv.GetInt(line ,"body_id");
				hair_id = csv.GetInt(line ,"hair_id");
				face_id = csv.GetInt(line ,"face_id");
				name               = csv.GetString(line , "name");
				// Any positive value turns spring bones on; zero or a negative value turns them
				// off.
				use_springbone = 0 < csv.GetInt(line ,"use_springbone");
			}
			
			public int				avatar_id { get; private set; }
			public int				chara_id { get; private set; }
			public int				body_id { get; private set; }
			public int				hair_id { get; private set; }
			public int				face_id { get; private set; }
			public string				name { get; private set; }
			public bool 			use_springbone { get; private set; }
		}
	}
}
