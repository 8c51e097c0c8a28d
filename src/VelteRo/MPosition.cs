/*
 * Loads the position CSV into a table keyed by the obj column, where each row gives x, y, z and
 * rotate as floats. Get returns the row for an obj name, and falls back to an all-zero One when
 * the name is unknown.
 */
using System.Collections.Generic;

using UnityEngine;

namespace VelteRo
{
    public class MPosition
    {
        private Dictionary<string, One> dict_;

        public MPosition()
        {
        }

        public static MPosition Create()
        {
            CsvLeader csvLeader = CsvLeader.Create(Util.LoadCacheFile(FileName.positionCsv));

            MPosition ret = new MPosition();
            ret.dict_ = new Dictionary<string, One>();
            for (int line = 0; line < csvLeader.Count(); line++)
            {
                string obj = csvLeader.GetString(line, "obj");
                // A repeated obj name replaces the earlier row.
                ret.dict_[obj] = new One(csvLeader, line);
            }
            return ret;
        }

        public One Get(string obj)
        {
            if (dict_.ContainsKey(obj))
            {
                return dict_[obj];
            }
            Util.Err(string.Format("■obj = {0} does not exist in {1}", obj, FileName.positionCsv));
            // Returning a fresh zeroed One instead of null lets callers call Position() without a
            // check, at the cost of placing unknown objects at the origin after the Util.Err
            // report.
            return new One();
        }

        public class One
        {
            public One()
            {
                x = 0;
                y = 0;
                z = 0;
                rotate = 0;
            }

            public One(CsvLeader csvLeader, int line)
            {
                x = csvLeader.GetFloat(line, "x");
                y = csvLeader.GetFloat(line, "y");
                z = csvLeader.GetFloat(line, "z");
                rotate = csvLeader.GetFloat(line, "rotate");
            }

            public float x { get; private set; }
            public float y { get; private set; }
            public float z { get; private set; }
            public float rotate { get; private set; }

            public Vector3 Position()
            {
                // rotate is not part of the vector, so callers read it separately.
                return new Vector3(x, y, z);
            }
        }
    }
}
