/*
 * Loads short stories from the cached CSV into a dictionary keyed by story_id and answers several
 * selection queries. The player-level and character-level lists are sorted by story_id. The talk
 * list filters one character's rows by weight, level, date window, weekday and hour at the current
 * time. The birthday list takes one character's flagged rows. Get logs through Util.Err and
 * returns null for an unknown id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelteRo
{
	public class MShortStory
	{
		private MShortStory()
		{
			dict = new Dictionary<int, One>();
		}

		public Dictionary<int, One> dict {
			get;
			private set;
		}

		public static MShortStory	Create()
		{
			CsvLeader			csv = CsvLeader.Create(Util.LoadCacheFile(FileName.shortStoryCsv));
			MShortStory val    = new MShortStory();
			for (int i = 0; i < csv.Count(); ++i) {
				One o    = new One(csv, i);
				val.dict[o.story_id] = o;
			}
			return val;
		}

		public One Get(int story_id)
		{
			if (dict.ContainsKey(story_id)) {
				return dict[story_id];
			}
			Util.Err(String.Format("■story_id = {0} does not exist in {1}", story_id, FileName.shortStoryCsv));
			return null;
		}

		public List<One>	GetPlayerLvList(int player_lv)
		{
			List<One> ret = new List<One>();
			// Rows with player_lv 0 are never included. For player_lv 5, a row needing 3 qualifies
			// and a row needing 6 does not.
			var list = dict.Where(s => 0 < s.Value.player_lv && s.Value.player_lv <= player_lv).OrderBy(s => s.Value.story_id);
			foreach (var one in list) {
				ret.Add(one.Value);
			}
			return ret;
		}

		public List<One>	GetCharaLvList(int chara_id, int chara_lv)
		{
			List<One> ret = new List<One>();
			// A non-positive chara_id returns an empty list without scanning.
			if (0 < chara_id) {
				var list = dict.Where(s => chara_id == s.Value.chara_id && 0 < s.Value.chara_lv && s.Value.chara_lv <= chara_lv).OrderBy(s => s.Value.story_id);
				foreach (var one in list) {
					ret.Add(one.Value);
				}
			}
			return ret;
		}

		/// <summary>
		/// The result is unsorted. On a row, chara_lv 0 and week 0 mean there is no requirement,
		/// and a null start_day or end_day leaves that side of the date range open.
		/// </summary>
		public List<One> GetTalkList(int chara_id, int chara_lv)
		{
			Date now = new Date();
			int day = now.ToDayInt();
			int nhour = now.ToHourInt();
			
			List<One> ret = new List<One>();
			foreach (var one in dict) {
				MShortStory.One s = one.Value;

				//キャラID
				if (s.chara_id != chara_id) {
					continue;
				}
				//漏れ防止
				if (s.weight <= 0){
					continue;
				}
				//キャラLV
				if (0 < s.chara_lv && chara_lv < s.chara_lv){
					continue;
				}
				//開始日
				if (s.start_day != null && now < s.start_day){
					continue;
				}
				//終了日
				if (s.end_day != null && s.end_day < now){
					continue;
				}
				//曜日
				if (0 < s.week && s.week != now.Week){
					continue;
				}
				//時刻
				if (s.start_hour != s.end_hour) {
					if (s.start_hour < s.end_hour) {
						if (nhour < s.start_hour){
							continue;
						}
						if (s.end_hour <= nhour){
							continue;
						}
					} else {
						if (s.end_hour <= nhour && nhour < s.start_hour){
							continue;
						}
					}
				}

				ret.Add(s);
			}
			return ret;
		}
		
		public List<One> GetBirthdayList(int chara_id)
		{
			List<One> ret = new List<One>();
			foreach (var one in dict) {
				MShortStory.One s = one.Value;
				//キャラID
				if (s.chara_id != chara_id) {
					continue;
				}
				//誕生日以外は無視
				if (!s.birthday) {
					// Birthday rows skip the weight, level, date, weekday and hour checks that
					// GetTalkList applies.
					continue;
				}
				
				ret.Add(s);
			}
			return ret;
		}

		public class	One
		{
			public One(CsvLeader csv, int line)
			{
				story_id               = csv.GetInt(line , "story_id");
				chara_lv               = csv.GetInt(line , "chara_lv");
				name               = csv.GetString(line , "name");
				parent    = new List<int>();
				// Split on '/' and only positive numbers are kept, so "12/15" gives [12, 15].
				string[] parentList = csv.GetString(line , "parent").Split('/');
				foreach (var p in parentList){
					int parentInt = Util.ParseInt(p);
					if (0 < parentInt){
						parent.Add(parentInt);
					}
				}
				
				player_lv = csv.GetInt(line ,"player_lv");
				chara_id = csv.GetInt(line ,"chara_id");
				start_day               = Date.DateOrNull(csv.GetString(line , "start_day"));
				end_day               = Date.DateOrNull(csv.GetString(line , "end_day"));
				start_hour               = Util.ParseInt(Util.AllNumberOfText(csv.GetString(line , "start_hour")));
				end_hour               = Util.ParseInt(Util.AllNumberOfText(csv.GetString(line , "end_hour")));
				week = csv.GetInt(line ,"week");
				birthday = csv.GetBool(line ,"birthday");
				weight = csv.GetInt(line ,"weight");
				use_bg = csv.GetBool(line ,"use_bg");
				use_eyecatch = csv.GetBool(line ,"use_eyecatch");
				eyecatch_title               = csv.GetString(line , "eyecatch_title");
				eyecatch_story               = csv.GetString(line , "eyecatch_story");
			}
			
			public int				story_id { get; private set; }
			public int				chara_id { get; private set; }
			public string				name { get; private set; }
			public List<int>		parent { get; private set; }
			public int				player_lv { get; private set; }
			public int				chara_lv { get; private set; }
			public Date				start_day { get; private set; }
			public Date				end_day { get; private set; }
			public int				start_hour { get; private set; }
			public int				end_hour { get; private set; }
			public int				week { get; private set; }
			public bool				birthday { get; private set; }
			public int				weight { get; private set; }
			public bool				use_bg { get; private set; }
			public bool				use_eyecatch { get; private set; }
			public string				eyecatch_title { get; private set; }
			public string				eyecatch_story { get; private set; }
		}
	}
}
