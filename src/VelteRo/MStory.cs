/*
 * Loads the story table from the cached CSV into a dictionary keyed by story_id. Each row carries
 * two parent lists, a character, level and count values, episode and chapter numbers, and titles.
 * Get logs through Util.Err and returns null for an unknown id.
 */
using System;
using System.Collections.Generic;

namespace VelteRo
{
	public class MStory
	{
		private MStory()
		{
			dict = new Dictionary<int, One>();
		}

		public Dictionary<int, One> dict {
			get;
			private set;
		}

		public static MStory	Create()
		{
			CsvLeader			csv = CsvLeader.Create(Util.LoadCacheFile(FileName.storyCsv));
			MStory val    = new MStory();
			for (int i = 0; i < csv.Count(); ++i) {
				One o    = new One(csv, i);
				// A repeated story_id overwrites the earlier row, so the last row wins.
				val.dict[o.story_id] = o;
			}
			return val;
		}

		public One Get(int story_id)
		{
			if (dict.ContainsKey(story_id)) {
				return dict[story_id];
			}
			Util.Err(String.Format("■story_id = {0} does not exist in {1}", story_id, FileName.storyCsv));
			return null;
		}

		public class	One
		{
			public One(CsvLeader csv, int line)
			{
				story_id               = csv.GetInt(line , "story_id");
				parent    = new List<int>();
				// Split on '/' and only positive values are kept, so "3/8" gives [3, 8].
				string[] parentList = csv.GetString(line , "parent").Split('/');
				foreach (var p in parentList){
					int parentInt = Util.ParseInt(p);
					if (0 < parentInt){
						parent.Add(parentInt);
					}
				}
				
				parent_or    = new List<int>();
				// Parsed the same way as parent but kept as a separate list, so the two columns
				// never mix.
				string[] parentOrList = csv.GetString(line , "parent_or").Split('/');
				foreach (var p in parentOrList){
					int parentInt = Util.ParseInt(p);
					if (0 < parentInt){
						parent_or.Add(parentInt);
					}
				}
				
				chara_id = csv.GetInt(line ,"chara_id");
				lv = csv.GetInt(line ,"lv");
				player_lv = csv.GetInt(line ,"player_lv");
				fan = csv.GetInt(line ,"fan");
				avatar = csv.GetInt(line ,"avatar");
				interior = csv.GetInt(line ,"interior");
				money = csv.GetInt(line ,"money");
				episode = csv.GetInt(line ,"episode");
				chapter = csv.GetInt(line ,"chapter");
				title               = csv.GetString(line , "title");
				episode_title               = csv.GetString(line , "episode_title");
				chapter_title               = csv.GetString(line , "chapter_title");
				dia = csv.GetInt(line ,"dia");
			}

			public int				story_id { get; private set; }
			public List<int>		parent { get; private set; }
			public List<int>		parent_or { get; private set; }
			public int				chara_id { get; private set; }
			public int				lv { get; private set; }
			public int				player_lv { get; private set; }
			public int				fan { get; private set; }
			public int				avatar { get; private set; }
			public int				interior { get; private set; }
			public int				money { get; private set; }
			public int				episode { get; private set; }
			public int				chapter { get; private set; }
			public string				title { get; private set; }
			public string				episode_title { get; private set; }
			public string				chapter_title { get; private set; }
			public int				dia { get; private set; }
		}
	}
}
