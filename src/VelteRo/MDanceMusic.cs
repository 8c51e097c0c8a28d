/*
 * Loads the dance music table from its cached CSV into a dictionary keyed by dance_music_id.
 * Create builds one One per row, with a later duplicate id overwriting an earlier one. Get returns
 * the record, or reports the missing id through Util.Err and returns null.
 */
using System;
using System.Collections.Generic;

namespace VelteRo
{
    public class MDanceMusic
    {
        public Dictionary<int, One> dict { get; private set; }

        private MDanceMusic()
        {
            dict = new Dictionary<int, One>();
        }

        public static MDanceMusic Create()
        {
            var csv = CsvLeader.Create(Util.LoadCacheFile(FileName.danceMusicCsv));

            var md = new MDanceMusic();
            for (int line = 0; line < csv.Count(); ++line)
            {
                var one = new One(csv, line);
                // Indexer assignment, so a repeated dance_music_id keeps only the last row read.
                md.dict[one.dance_music_id] = one;
            }
            return md;
        }

        public One Get(int dance_music_id)
        {
            if (dict.ContainsKey(dance_music_id))
            {
                return dict[dance_music_id];
            }

			// Callers receive null after this report and must check for it before using the
			// result.
			Util.Err(string.Format("■dance_music_id = {0} does not exist in {1}", dance_music_id, FileName.danceMusicCsv));
            return null;
        }

        public class One
        {
            public One(CsvLeader csv, int line)
            {
                dance_music_id = csv.GetInt(line, "dance_music_id");
                dance_bgm = csv.GetString(line, "dance_bgm");
                title = csv.GetString(line, "title");
                artist_1 = csv.GetString(line, "artist_1");
                artist_2 = csv.GetString(line, "artist_2");
            }

            public int dance_music_id { get; private set; }
            public string dance_bgm { get; private set; }
            public string title { get; private set; }
            public string artist_1 { get; private set; }
            public string artist_2 { get; private set; }
        }
    }
}
