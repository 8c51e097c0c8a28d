/*
 * Groups voice ids from the cached dance voice CSV by character and by voice type, where the type
 * values are the constants in Type. Create fills a two-level dictionary, character id to type to a
 * list of voice ids, and drops duplicate ids within one list. GetVoice never returns null: an
 * unknown character or type yields a new empty list.
 */
using System;
using System.Collections.Generic;

namespace VelteRo
{
    public class MDanceVoice
    {
        public static class Type
        {
            /// <summary>
            /// MIN and MAX bound the valid type range 1 to 4, so START shares the value of MIN and
            /// FEVER shares the value of MAX.
            /// </summary>
            public static readonly int MIN    = 1;
            public static readonly int START  = 1;
            public static readonly int CUTIN  = 2;
            public static readonly int END    = 3;
            public static readonly int FEVER  = 4;
            public static readonly int MAX    = 4;
        }

        private Dictionary<int, Dictionary<int, List<int>>> dict_ = new Dictionary<int, Dictionary<int, List<int>>>();

        public MDanceVoice()
        {
        }

        public static MDanceVoice Create()
        {
            var csv = CsvLeader.Create(Util.LoadCacheFile(FileName.danceVoiceCsv));

            var m = new MDanceVoice();
            var dict = m.dict_;
			for (int line = 0; line < csv.Count(); ++line)
            {
                int chara_id = csv.GetInt(line, "chara_id");
                int type     = csv.GetInt(line, "type");
                int voice_id = csv.GetInt(line, "voice_id");
                // Inner dictionaries and lists are created the first time a character or type
                // appears, so later rows just append.
                if (!dict.ContainsKey(chara_id)) { dict.Add(chara_id, new Dictionary<int, List<int>>()); }
                if (!dict[chara_id].ContainsKey(type)) { dict[chara_id].Add(type, new List<int>()); }
                // List.Contains keeps each voice id once per character and type while preserving
                // first-seen file order.
                if (!dict[chara_id][type].Contains(voice_id)) { dict[chara_id][type].Add(voice_id); }
            }
            return m;
        }

        public List<int> GetVoice(int chara_id, int type)
        {
            // The stored list itself is returned, so changes a caller makes to it affect later
            // calls for the same character and type.
            if (dict_.ContainsKey(chara_id) && dict_[chara_id].ContainsKey(type)) { return dict_[chara_id][type]; }
            return new List<int>();
        }
    }
}
