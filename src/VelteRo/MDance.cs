/*
 * Loads the dance master table from the cached dance CSV and keeps one immutable record per row,
 * looked up by dance_id. Create reads the file once through CsvLeader, builds a One from each row
 * and stores it in dict. Get is the checked lookup: on a miss it reports through Util.Err and
 * returns null, so callers must handle null.
 */
using System;
using System.Collections.Generic;

namespace VelteRo
{
    public class MDance
    {
        /// <summary>
        /// Keyed by dance_id and filled only by Create, since the constructor is private; the
        /// setter is private but the dictionary itself is public and can be changed by any caller.
        /// </summary>
        public Dictionary<int, One> dict { get; private set; }

        private MDance()
        {
            dict = new Dictionary<int, One>();
        }

        /// <summary>
        /// Rows are read in file order, one One per row, so every column named in the One
        /// constructor must exist in the CSV.
        /// </summary>
        public static MDance Create()
        {
            var csv = CsvLeader.Create(Util.LoadCacheFile(FileName.danceCsv));

            var md = new MDance();
            for (int line = 0; line < csv.Count(); ++line)
            {
                var one = new One(csv, line);
                // Indexer assignment rather than Add, so a repeated dance_id does not throw; the
                // later row replaces the earlier one, e.g. two rows with id 5 leave only the
                // second.
                md.dict[one.dance_id] = one;
            }
            return md;
        }

        public One Get(int dance_id)
        {
            if (dict.ContainsKey(dance_id))
            {
                return dict[dance_id];
            }

			// The error is reported, but execution continues to the null return rather than
			// stopping here.
			Util.Err(string.Format("■dance_id = {0} does not exist in {1}", dance_id, FileName.danceCsv));
            return null;
        }

        public class One
        {
            /// <summary>
            /// Each property is read from the same row index of the shared CsvLeader; integer
            /// columns go through GetInt, and text columns through GetString.
            /// </summary>
            public One(CsvLeader csv, int line)
            {
                dance_id = csv.GetInt(line, "dance_id");
                name = csv.GetString(line, "name");
                outline1 = csv.GetString(line, "outline1");
                outline2 = csv.GetString(line, "outline2");
                outline3 = csv.GetString(line, "outline3");
                event_id = csv.GetInt(line, "event_id");
                stage_id = csv.GetInt(line, "stage_id");
                da_rate = csv.GetInt(line, "da_rate");
                vo_rate = csv.GetInt(line, "vo_rate");
                rh_rate = csv.GetInt(line, "rh_rate");
                touch_affection = csv.GetInt(line, "touch_affection");
                touch_small_min = csv.GetInt(line, "touch_small_min");
                touch_small_max = csv.GetInt(line, "touch_small_max");
                touch_medium_bp = csv.GetInt(line, "touch_medium_bp");
                touch_medium_min = csv.GetInt(line, "touch_medium_min");
                touch_medium_max = csv.GetInt(line, "touch_medium_max");
                touch_large_bp = csv.GetInt(line, "touch_large_bp");
                touch_large_min = csv.GetInt(line, "touch_large_min");
                touch_large_max = csv.GetInt(line, "touch_large_max");
                // The four day and hour columns are read as text, passed through
                // Util.AllNumberOfText and then parsed with Util.ParseInt, unlike the other
                // integer columns, which are read directly with GetInt.
                start_day = Util.ParseInt(Util.AllNumberOfText(csv.GetString(line, "start_day")));
                end_day = Util.ParseInt(Util.AllNumberOfText(csv.GetString(line, "end_day")));
                start_hour = Util.ParseInt(Util.AllNumberOfText(csv.GetString(line, "start_hour")));
                end_hour = Util.ParseInt(Util.AllNumberOfText(csv.GetString(line, "end_hour")));
                week = csv.GetInt(line, "week");
                dance_time = csv.GetInt(line, "dance_time");
                drop_count = csv.GetInt(line, "drop_count");
            }

            public int dance_id { get; private set; }
            public string name { get; private set; }
            public string outline1 { get; private set; }
            public string outline2 { get; private set; }
            public string outline3 { get; private set; }
            public int event_id { get; private set; }
            public int stage_id { get; private set; }
            public int da_rate { get; private set; }
            public int vo_rate { get; private set; }
            public int rh_rate { get; private set; }
            public int touch_affection { get; private set; }
            public int touch_small_min { get; private set; }
            public int touch_small_max { get; private set; }
            public int touch_medium_bp { get; private set; }
            public int touch_medium_min { get; private set; }
            public int touch_medium_max { get; private set; }
            public int touch_large_bp { get; private set; }
            public int touch_large_min { get; private set; }
            public int touch_large_max { get; private set; }
            public int start_day { get; private set; }
            public int end_day { get; private set; }
            public int start_hour { get; private set; }
            public int end_hour { get; private set; }
            public int week { get; private set; }
            public int dance_time { get; private set; }
            public int drop_count { get; private set; }
        }
    }
}
