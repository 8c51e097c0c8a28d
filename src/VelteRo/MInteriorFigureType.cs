/*
 * Loads per-figure-type layout grids, one text file per type, on demand and caches them by type
 * id. Load must be called for a type before Get, because Get only reads the cache and reports a
 * missing entry through Util.Err. One parses its file in order: lines starting with "//" are
 * removed, then a "size_x,size_z" line, then size_z rows of size_x cell codes, then the return
 * icon x,y,z, then the picture icon x,y,z. If the file stops early or a line is too short, parsing
 * ends and the rest keeps default values.
 */
using System;
using System.Collections.Generic;

namespace VelteRo
{
    public class MInteriorFigureType
    {
        public static class Type
        {
            /// <summary>
            /// Byte codes stored in a layout cell; the rotated variants step by one per 90 degrees,
            /// e.g. CHAIR_0 is 10 and CHAIR_270 is 13.
            /// </summary>
            public static readonly byte EMPTY       = 0;

            public static readonly byte THROUGH     = 1;
            public static readonly byte STOP        = 2;
            public static readonly byte CHAIR       = 3;
            public static readonly byte TABLE       = 4;

            public static readonly byte CHAIR_0     = 10;
            public static readonly byte CHAIR_90    = 11;
            public static readonly byte CHAIR_180   = 12;
            public static readonly byte CHAIR_270   = 13;

            public static readonly byte SET_CHAIR_0   = 20;
            public static readonly byte SET_CHAIR_90  = 21;
            public static readonly byte SET_CHAIR_180 = 22;
            public static readonly byte SET_CHAIR_270 = 23;

            public static readonly byte WAIT_SPACE_0   = 30;
            public static readonly byte WAIT_SPACE_90  = 31;
            public static readonly byte WAIT_SPACE_180 = 32;
            public static readonly byte WAIT_SPACE_270 = 33;

            public static readonly byte ACTION_0    = 50;
            public static readonly byte ACTION_90  = 51;
            public static readonly byte ACTION_180  = 52;
            public static readonly byte ACTION_270  = 53;

            public static readonly byte COOK_0      = 60;
            public static readonly byte COOK_90     = 61;
            public static readonly byte COOK_180    = 62;
            public static readonly byte COOK_270    = 63;

			public static readonly byte SET_TABLE	= 99;
        }

        /// <summary>
        /// Cache filled only by Load, keyed by figure type id.
        /// </summary>
        private Dictionary<int, One> dict = new Dictionary<int, One>();

        public MInteriorFigureType()
        {
        }

        public void Load(int interior_figure_type)
        {
            // Each call reads and parses the file again and replaces any cached entry for the same
            // id.
            dict[interior_figure_type] = new One(interior_figure_type);
        }

        public One Get(int interior_figure_type)
        {
            if (dict.ContainsKey(interior_figure_type))
            {
                return dict[interior_figure_type];
            }
            // The message names the file path that Load would read for this id.
            Util.Err(string.Format("■not exist file {0}", FileName.InteriorFigureTypeCsv(interior_figure_type)));
            return null;
        }

        public class One
        {
            public One(int interior_figure_type)
            {
                string textAll = Util.BytesToUTF8(Util.LoadCacheFile(FileName.InteriorFigureTypeCsv(interior_figure_type)));
                // Removing carriage returns first lets files with CRLF or LF line endings split
                // the same way on '\n'.
                var lines = textAll.Replace("\r", string.Empty).Split('\n');

                if (lines.Length <= 0)
                {
                    return;
                }

                int lineCount = lines.Length;
                //  先頭が「//」の行は飛ばす
                for (int line = 0; line < lineCount; )
                {
                    if (lines[line].StartsWith("//"))
                    {
                        // Removing a comment line shifts all later lines up one and shrinks
                        // lineCount; line is not advanced, so the next line, now at the same
                        // index, is checked too, e.g. two "//" lines in a row are both removed.
                        for (int idx = line; idx < lineCount - 1; ++idx)
                        {
                            lines[idx] = lines[idx + 1];
                        }
                        --lineCount;
                    }
                    else
                    {
                        ++line;
                    }
                }

                // Both arrays are allocated before parsing, so they exist with zeros even if
                // parsing stops early.
                return_icon_position = new float[3];
			   	picture_icon_position = new float[3];

                //  データ取得
                int line_idx = 0;
                // The loop body always ends in a break, so it runs once; each break is an early
                // exit when the data runs short.
                for (;;)
                {
                    if (line_idx + 1 > lineCount) { break; }
                    {
                        //  サイズ
                        var data = lines[line_idx++].Split(',');
                        if (data.Length < 2) { break; }
                        // For example, a first line of "3,2" gives size_x 3 and size_z 2, so two
                        // rows of three values each follow and fill type[0..1, 0..2].
                        size_x = Util.ParseInt(data[0]);
                        size_z = Util.ParseInt(data[1]);
                        //  行列
                        type = new byte[size_z, size_x];
                        // The grid is allocated as [z, x] before this line-count check, so if too
                        // few lines remain it exists but stays all EMPTY.
                        if (line_idx + size_z > lineCount) { break; }
                        for (int z = 0; z < size_z; z++)
                        {
                            data = lines[line_idx++].Split(',');
                            // A row with fewer than size_x values ends the row loop; cells not yet
                            // filled stay 0, and parsing moves on to the icon lines.
                            if (size_x > data.Length) { break; }
                            for (int x = 0; x < size_x; x++)
                            {
                                // Each cell code is parsed as an int and cast to byte to match the
                                // Type constants.
                                type[z, x] = (byte)Util.ParseInt(data[x]);
                            }
                        }
                        //  Returnアイコンの座標
                        if (line_idx + 1 > lineCount) { break; }
                        // The three floats become x, y and z in that order; fewer than three
                        // values leave the position at zero and skip the picture icon line.
                        data = lines[line_idx++].Split(',');
                        if (data.Length < 3) { break; }
                        return_icon_position[0] = Util.ParseFloat(data[0]);
                        return_icon_position[1] = Util.ParseFloat(data[1]);
                        return_icon_position[2] = Util.ParseFloat(data[2]);
                        //  Pictureアイコンの座標
                        if (line_idx + 1 > lineCount) { break; }
                        data = lines[line_idx++].Split(',');
                        if (data.Length < 3) { break; }
                        picture_icon_position[0] = Util.ParseFloat(data[0]);
                        picture_icon_position[1] = Util.ParseFloat(data[1]);
                        picture_icon_position[2] = Util.ParseFloat(data[2]);
                        break;
                    }
                }
            }

            //  配列サイズ
            public int size_x { get; private set; }
            /// <summary>
            /// Row count of type, matching its first dimension; size_x matches the second.
            /// </summary>
            public int size_z { get; private set; }
            public byte[,] type { get; private set; }

            //  Returnアイコンの座標
            public float[] return_icon_position { get; private set; }
            //  Pictureアイコンの座標
            public float[] picture_icon_position { get; private set; }
		}
	}
}
