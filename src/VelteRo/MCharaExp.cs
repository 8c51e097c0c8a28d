/*
 * Reads the staff/character level table, mapping each level to the experience needed for the next
 * level, and tracks the highest level found. Create scans every row. It updates maxLv as it goes
 * and stores each row's next value under that row's lv.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VelteRo
{
	/// <summary>
	/// 職員・キャラレベルマスターデータ
	/// </summary>
	public class MCharaExp
	{
        /// <summary>
        /// ワンデータ
        /// </summary>
        class One
        {
            /// <summary>
            /// Only the next column is read here; the level key is read separately by Create.
            /// </summary>
            public One(CsvLeader csv, int line)
            {
                next = csv.GetInt(line, "next");
            }

            public int next { get; private set; }
        }

        /// <summary>
        /// 全レベルで職員の上限
        /// </summary>
        public int maxLv { get; private set; }

        /// <summary>
        /// テーブル上でのレベルとデータ
        /// </summary>
        Dictionary<int, One> dict_ = new Dictionary<int, One>();

        public MCharaExp()
        {
        }

        /// <summary>
        /// ファイル内容を解析してデータ作成
        /// </summary>
        public static MCharaExp Create()
		{
            CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.charaExpCsv));

			MCharaExp res = new MCharaExp();
			for (int i = 0; i < csv.Count(); i++)
			{
				int lv = csv.GetInt(i, "lv");
				if (res.maxLv < lv)
				{
					res.maxLv = lv;
				}

				// A repeated level overwrites the earlier entry, but maxLv has already taken that
				// level into account.
				res.dict_[lv] = new One(csv, i);
			}
			return res;
		}

        /// <summary>
        /// 次のレベル必要経験値取得
        /// </summary>
        public int GetNext(int lv)
        {
            // Levels not in the table, including levels above maxLv, return 0.
            if(dict_.ContainsKey(lv))
            {
                return dict_[lv].next;
            }

            return 0;
        }
	}
}
