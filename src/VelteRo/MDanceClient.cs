/*
 * Loads the dance client table from the cached CSV into a dictionary keyed by client_id.
 * GetCharaList returns rows with a positive chara_id. Random draws only from rows with chara_id 0
 * whose event_dance_id matches the one requested. Get logs through Util.Err and returns null for
 * an unknown id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelteRo
{
	public class MDanceClient
	{
		private MDanceClient()
		{
			dict = new Dictionary<int, One>();
		}
		
		public Dictionary<int, One> dict {
			get;
			private set;
		}

		public static MDanceClient	Create()
		{
			CsvLeader			csv = CsvLeader.Create(Util.LoadCacheFile(FileName.danceClientCsv));
			MDanceClient val    = new MDanceClient();
			for (int i = 0; i < csv.Count(); ++i) {
				One o    = new One(csv, i);
				// A repeated client_id overwrites the earlier row.
				val.dict[o.client_id] = o;
			}
			return val;
		}
		
		public One Get(int client_id)
		{
			if (dict.ContainsKey(client_id)) {
				return dict[client_id];
			}
			Util.Err(String.Format("■client_id = {0} does not exist in {1}" , client_id , FileName.danceClientCsv));
			return null;
		}

		/// <summary>
		/// The result follows the dictionary's enumeration order and is not sorted.
		/// </summary>
		public List<One>	GetCharaList()
		{
			List<One> ret = new List<One>();
			foreach (var d in dict) {
				if (0 < d.Value.chara_id) {
					ret.Add(d.Value);
				}
			}
			return ret;
		}
		
		/// <summary>
		/// The default of 0 selects rows whose event_dance_id is 0. Returns null when no row
		/// qualifies; otherwise it picks a random index up to Count - 1.
		/// </summary>
		public One Random(int event_dance_id = 0)
		{
			List<KeyValuePair<int, One>> l = dict.Where(s => s.Value.chara_id == 0 && event_dance_id == s.Value.event_dance_id).ToList();
			if (l.Count <= 0)
			{
				return null;
			}
			return l[Util.RandInt(0, (l.Count - 1))].Value;
		}
		
		public class	One
		{
			public One(CsvLeader csv, int line)
			{
				client_id               = csv.GetInt(line , "client_id");
				chara_id = csv.GetInt(line ,"chara_id");
				avatar_id = csv.GetInt(line ,"avatar_id");
				apper_texts            = new List<string>();
				for(int i = 1; i <= 3; ++i) {
					// Each of the three texts has ConstData.REPLACE_OLD replaced by
					// ConstData.REPLACE_NEW as it is read.
					apper_texts.Add(csv.GetString(line , String.Format("apper_text{0}", i)).Replace(ConstData.REPLACE_OLD, ConstData.REPLACE_NEW));
				}
				event_dance_id = csv.GetInt(line , "event_dance_id");
				event_appre_rate = csv.GetInt(line , "event_appre_rate");
				event_point = csv.GetInt(line , "event_point");
			}
			
			public int				client_id { get; private set; }
			public int				chara_id { get; private set; }
			public int				avatar_id { get; private set; }
			public List<string>		apper_texts { get; private set; }//レッスン時に流す文字リスト
			public  int  			event_dance_id {get; private set;}			//0だったら通常、1以上だったらダンスイベント
			public int  			event_appre_rate {get; private set;}		//レッスンのアピールポイントのUP率
			public int  			event_point { get; private set; }           //加算されるイベントポイント
		}
	}
}
