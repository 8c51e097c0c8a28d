/*
 * Reads the player level table. For each level it holds the experience needed for the next level,
 * the client cap, the dance-order cap, and a per-client order interval built from a fixed value
 * plus a random extra. Create parses rows into per-level data and records the highest level. Each
 * row's constructor reads MasterData's client table, so that table must be loaded before Create
 * runs. The public query methods return 0 for any level or client they do not know.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VelteRo
{
	/// <summary>
	/// プレイヤーレベルマスターデータ
	/// </summary>
	public class MExp
	{
		/// <summary>
		/// 出現間隔用のワンデータ
		/// </summary>
		private class OrderSpan
		{
			/// <summary>
			/// Column names come from the client ID: i = 3 reads chara3_span and chara3_span_rand.
			/// </summary>
			public OrderSpan(CsvLeader csv, int line, int i)
			{
				string str = string.Format("chara{0}_span", i);

				span = csv.GetInt(line, str);
				rand = csv.GetInt(line, str + "_rand");
			}

			//　固定値
			public int span
			{
				get;
				private set;
			}

			//　ランダム加算
			public int rand
			{
				get;
				private set;
			}

			public int Span()
			{
				// Draws a fresh random value on every call, using span and span + rand as the
				// bounds: span 10 with rand 5 gives bounds 10 and 15.
				return Util.RandInt(span, span + rand);
			}
		}

		/// <summary>
		/// ワンデータ
		/// </summary>
		private class One
		{
			private Dictionary<int, OrderSpan> span;

			public One(CsvLeader csv, int line)
			{
				lv = csv.GetInt(line, "lv");
				next = csv.GetInt(line, "next");
				client = csv.GetInt(line, "client");
				dance_order_count = csv.GetInt(line, "dance_order_count");

				// Only clients with the order_count flag set get an interval entry; other client
				// IDs fall through to 0 in Span.
				span = new Dictionary<int, OrderSpan>();
				var cl = MasterData.Get().mClient;
				foreach (var ole in cl.dict)
				{
					var d = ole.Value;
					if (!d.order_count){ continue; }

					span[d.client_id] = new OrderSpan(csv, line, d.client_id);
				}
			}

			//　テーブル上でのレベル
			public int lv
			{
				get;
				private set;
			}

			//　次のレベルまでの必要経験値
			public int next
			{
				get;
				private set;
			}

			//　客の上限
			public int client
			{
				get;
				private set;
			}

			//　ダンス注文の上限同時チャレンジ数
			public int dance_order_count
			{
				get;
				private set;
			}

			/// <summary>
			/// 注文出現間隔取得
			/// </summary>
			public int Span(int i)
			{
				// A client ID with no entry returns 0 instead of throwing.
				if(!span.ContainsKey(i))
				{
					return 0;
				}
				return span[i].Span();
			}
		}

		/// <summary>
		/// 全レベルでプレイヤーレベルの上限
		/// </summary>
		public int maxLv
		{
			get;
			private set;
		}

		/// <summary>
		/// テーブル上でのレベルとデータ
		/// </summary>
		private Dictionary<int, One> dict_;

		public MExp()
		{
			dict_ = new Dictionary<int, One>();
		}

		/// <summary>
		/// ファイル内容を解析してデータ作成
		/// </summary>
		public static MExp Create()
		{
            CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.expCsv));

			MExp res = new MExp();
			// Starts at 1, so an empty table or one with only lower levels still reports maxLv as
			// 1.
			int maxLv = 1;
			for (int i = 0; i < csv.Count(); i++)
			{
				One one = new One(csv, i);
				// A repeated lv replaces the earlier row.
				res.dict_[one.lv] = one;

				if (maxLv < one.lv)
				{
					maxLv = one.lv;
				}
			}
			res.maxLv = maxLv;
			return res;
		}

		/// <summary>
		/// 次のレベルまでの必要経験値
		/// </summary>
		public int Next(int lv)
		{
			if (dict_.ContainsKey(lv))
			{
				return dict_[lv].next;
			}

			return 0;
		}

		/// <summary>
		/// 同時来店上限
		/// </summary>
		public int Client(int lv)
		{
			if (dict_.ContainsKey(lv))
			{
				return dict_[lv].client;
			}

			return 0;
		}

		/// <summary>
		/// ダンス注文挑戦可能数
		/// </summary>
		public int DanceOrderCount(int lv)
		{
			if(dict_.ContainsKey(lv))
			{
				return dict_[lv].dance_order_count;
			}

			return 0;
		}

		/// <summary>
		/// 注文出現間隔
		/// </summary>
		public int Span(int lv, int client_id)
		{
			// Returns 0 when the level is unknown, and also when the level exists but the client
			// has no interval entry; otherwise it returns a new random interval on each call.
			if (dict_.ContainsKey(lv))
			{
				return dict_[lv].Span(client_id);
			}

			return 0;
		}
	}
}
