/*
 * Loads the client table from the cached CSV into a dictionary keyed by client_id, and offers
 * lookup by id and random selection. Each One holds per-level reaction lists sized by MasterData's
 * food_lv_max, so the utility master must be loaded before Create runs. Get logs through Util.Err
 * and returns null for an unknown id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelteRo
{
	public class MClient
	{
		private MClient()
		{
			dict = new Dictionary<int, One>();
		}

		public Dictionary<int, One> dict {
			get;
			private set;
		}

		public static MClient	Create()
		{
			CsvLeader			csv = CsvLeader.Create(Util.LoadCacheFile(FileName.clientCsv));
			MClient val    = new MClient();
			for (int i = 0; i < csv.Count(); ++i) {
				One o    = new One(csv, i);
				// A repeated client_id overwrites the earlier row, so the last row wins.
				val.dict[o.client_id] = o;
			}
			return val;
		}

		public One Get(int client_id)
		{
			if (dict.ContainsKey(client_id)) {
				return dict[client_id];
			}
			Util.Err(String.Format("■client_id = {0} does not exist in {1}" , client_id , FileName.clientCsv));
			return null;
		}

		/// <summary>
		/// Picks one client whose order_count flag is false. Returns null when every row has the
		/// flag set or the table is empty.
		/// </summary>
		public One Random()
		{
			List<KeyValuePair<int, One>> l = dict.Where(s => !s.Value.order_count).ToList();
			if (l.Count <= 0)
			{
				return null;
			}
			// The last valid index, Count - 1, is passed as the upper bound, so with three
			// candidates the call is RandInt(0, 2).
			return l[Util.RandInt(0, (l.Count - 1))].Value;
		}

		public class	One
		{
			public One(CsvLeader csv, int line)
			{
				client_id               = csv.GetInt(line , "client_id");
				chara_id = csv.GetInt(line ,"chara_id");
				avatar_id = csv.GetInt(line ,"avatar_id");
				order_count = csv.GetBool(line ,"order_count");
				come_voice = csv.GetInt(line ,"come_voice");
				order_wait_anim               = csv.GetString(line , "order_wait_anim");
				order_wait_face_anim               = csv.GetString(line , "order_wait_face_anim");

				// Always exactly three entries, read in order from columns order_wait_text_1 to
				// order_wait_text_3.
				order_wait_text    = new List<string>();
				for(int i = 1; i <= 3; ++i) {
					order_wait_text.Add(csv.GetString(line , String.Format("order_wait_text_{0}", i)));
				}
				
				eat_start_anim               = csv.GetString(line , "eat_start_anim");
				eat_start_face_anim               = csv.GetString(line , "eat_start_face_anim");

				reaction    = new List<int>();
				reaction_text    = new List<string>();
				reaction_anim    = new List<string>();
				reaction_face_anim    = new List<string>();
				// lv is read from MasterData once. Each of the four reaction lists gets one entry
				// per level, so with food_lv_max 3 they read columns reaction_1 to reaction_3 and
				// index 0 belongs to level 1. With food_lv_max 0 the lists stay empty.
				for (int lv = MasterData.Get().mUtility.food_lv_max , i = 1 ; i <= lv ; ++i ){
					reaction.Add(csv.GetInt(line , String.Format("reaction_{0}", i)));
					reaction_text.Add(csv.GetString(line , String.Format("reaction_{0}_text", i)));
					reaction_anim.Add(csv.GetString(line , String.Format("reaction_{0}_anim", i)));
					reaction_face_anim.Add(csv.GetString(line , String.Format("reaction_{0}_face_anim", i)));
				}

				no_seat_text    = new List<string>();
				no_seat_anim    = new List<string>();
				no_seat_face_anim    = new List<string>();
				// Three no-seat variants. The text, anim and face anim lists share an index, so
				// entry i in each list belongs to the same variant.
				for(int i = 1; i <= 3; ++i) {
					no_seat_text.Add(csv.GetString(line , String.Format("no_seat_{0}_text", i)));
					no_seat_anim.Add(csv.GetString(line , String.Format("no_seat_{0}_anim", i)));
					no_seat_face_anim.Add(csv.GetString(line , String.Format("no_seat_{0}_face_anim", i)));
				}
			}
			
			public int				client_id { get; private set; }
			public int				chara_id { get; private set; }
			public int				avatar_id { get; private set; }
			public bool				order_count { get; private set; }
			public int				come_voice { get; private set; }
			public string				order_wait_anim { get; private set; }
			public string				order_wait_face_anim { get; private set; }
			public List<string>				order_wait_text { get; private set; }
			public string				eat_start_anim { get; private set; }
			public string				eat_start_face_anim { get; private set; }
			public List<int>				reaction { get; private set; }
			public List<string>				reaction_text { get; private set; }
			public List<string>				reaction_anim { get; private set; }
			public List<string>				reaction_face_anim { get; private set; }
			public List<string>				no_seat_text { get; private set; }	//店が満席の時の発言
			public List<string>				no_seat_anim { get; private set; }	//店が満席の時のアニメーション
			public List<string>				no_seat_face_anim { get; private set; }	//店が満席の時のアニメーション
		}
	}
}
