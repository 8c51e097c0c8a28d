/*
 * Reads the init CSV as key/value rows and gathers them into one object of starting values. The
 * key column of each row picks the target: most keys set one integer from value1, interior_set and
 * card append to lists, and player_avatar and chara fill dictionaries. A field whose key never
 * appears keeps its default of zero, and a collection with no matching rows stays empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VelteRo
{
    public class MInit
    {
        public MInit()
        {
        }

        public int lv { get; private set; }
        public int exp { get; private set; }
        public int money { get; private set; }
        public int coin { get; private set; }
        public int shop_size_max { get; private set; }
        public int shop_size_x { get; private set; }
        public int shop_size_z { get; private set; }
        /// <summary>
        /// Holds one entry per interior_set row, in file order; it is empty when there are none.
        /// </summary>
        public List<Interior> interior { get; private set; }
        /// <summary>
        /// Every card row adds its value1, so repeated values are kept in file order.
        /// </summary>
        public List<int> card { get; private set; }
        public int stage { get; private set; }
        public int area_wall { get; private set; }
        public int area_floor { get; private set; }
        public int door { get; private set; }
        public int kitchen_wall_id { get; private set; }
        public int kitchen_floor_id { get; private set; }
        public int background_id { get; private set; }
        public int deck_center { get; private set; }
        public int deck_left { get; private set; }
        public int deck_right { get; private set; }
        public int deck_support1 { get; private set; }
        public int deck_support2 { get; private set; }
        public int deck_support3 { get; private set; }
        /// <summary>
        /// Maps the value1 of a player_avatar row to its value2.
        /// </summary>
        public Dictionary<int, int> avatar { get; private set; }
        /// <summary>
        /// Maps the value1 of a chara row to a two-element array {value2, value3}.
        /// </summary>
        public Dictionary<int, int[]> chara_lv { get; private set; }

        public static MInit Create()
        {
            CsvLeader csvLeader = CsvLeader.Create(Util.LoadCacheFile(FileName.initCsv));

            MInit ret = new MInit();
            // The collections are created before the loop so that they exist even when the file
            // has no matching rows.
            ret.interior = new List<Interior>();
            ret.card = new List<int>();
            ret.avatar = new Dictionary<int, int>();
            ret.chara_lv = new Dictionary<int, int[]>();
            for (int i = 0; i < csvLeader.Count(); ++i)
            {
                // The key comparison is exact and case-sensitive, and a row whose key matches no
                // branch is skipped.
                string key = csvLeader.GetString(i, "key");
                if ("lv" == key)
                {
                    // Scalar keys are plain assignments, so if a key appears twice the last row
                    // wins.
                    ret.lv = csvLeader.GetInt(i, "value1");
                }
                else if ("exp" == key)
                {
                    ret.exp = csvLeader.GetInt(i, "value1");
                }
                else if ("money" == key)
                {
                    ret.money = csvLeader.GetInt(i, "value1");
                }
                else if ("coin" == key)
                {
                    ret.coin = csvLeader.GetInt(i, "value1");
                }
                else if ("interior_set" == key)
                {
                    Interior interior = new Interior(csvLeader, i);
                    ret.interior.Add(interior);
                }
                else if ("card" == key)
                {
                    // For example, card rows with value1 10 and then 20 leave card as [10, 20].
                    ret.card.Add(csvLeader.GetInt(i, "value1"));
                }
                else if ("shop_size_max" == key)
                {
                    ret.shop_size_max = csvLeader.GetInt(i, "value1");
                }
                else if ("shop_size_x" == key)
                {
                    ret.shop_size_x = csvLeader.GetInt(i, "value1");
                }
                else if ("shop_size_z" == key)
                {
                    ret.shop_size_z = csvLeader.GetInt(i, "value1");
                }
                else if ("stage" == key)
                {
                    ret.stage = csvLeader.GetInt(i, "value1");
                }
                else if ("area_wall" == key)
                {
                    ret.area_wall = csvLeader.GetInt(i, "value1");
                }
                else if ("area_floor" == key)
                {
                    ret.area_floor = csvLeader.GetInt(i, "value1");
                }
                else if ("door" == key)
                {
                    ret.door = csvLeader.GetInt(i, "value1");
                }
                else if ("kitchen_floor_id" == key)
                {
                    ret.kitchen_floor_id = csvLeader.GetInt(i, "value1");
                }
                else if ("kitchen_wall_id" == key)
                {
                    ret.kitchen_wall_id = csvLeader.GetInt(i, "value1");
                }
                else if ("background_id" == key)
                {
                    ret.background_id = csvLeader.GetInt(i, "value1");
                }
                else if ("deck_center" == key)
                {
                    ret.deck_center = csvLeader.GetInt(i, "value1");
                }
                else if ("deck_left" == key)
                {
                    ret.deck_left = csvLeader.GetInt(i, "value1");
                }
                else if ("deck_right" == key)
                {
                    ret.deck_right = csvLeader.GetInt(i, "value1");
                }
                else if ("deck_support1" == key)
                {
                    ret.deck_support1 = csvLeader.GetInt(i, "value1");
                }
                else if ("deck_support2" == key)
                {
                    ret.deck_support2 = csvLeader.GetInt(i, "value1");
                }
                else if ("deck_support3" == key)
                {
                    ret.deck_support3 = csvLeader.GetInt(i, "value1");
                }
                else if ("player_avatar" == key)
                {
                    // A second player_avatar row with the same value1 replaces the value2 stored
                    // from the first.
                    ret.avatar[csvLeader.GetInt(i, "value1")] = csvLeader.GetInt(i, "value2");
                }
                else if ("chara" == key)
                {
                    int charaId = csvLeader.GetInt(i, "value1");
                    // Index 0 holds value2 and index 1 holds value3; a row with value1 3, value2 5
                    // and value3 7 stores chara_lv[3] = {5, 7}.
                    int[] value = new int[] { csvLeader.GetInt(i, "value2"), csvLeader.GetInt(i, "value3") };
                    // A repeated value1 replaces the whole array.
                    ret.chara_lv[charaId] = value;
                }
            }

            return ret;
        }

        /// <summary>
        /// Placement of one interior item, built from the value1 to value4 columns of a single
        /// interior_set row.
        /// </summary>
        public class Interior
        {
            public Interior(CsvLeader csv, int line)
            {
                // value1 becomes the id, value2 and value3 become x and z, and value4 becomes
                // rotate, all read as integers.
                interior_id = csv.GetInt(line, "value1");
                x = csv.GetInt(line, "value2");
                z = csv.GetInt(line, "value3");
                rotate = csv.GetInt(line, "value4");
            }

            public int interior_id { get; private set; }

            public int x { get; private set; }
            public int z { get; private set; }
            public int rotate { get; private set; }
        }
    }
}
