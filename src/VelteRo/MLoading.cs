/*
 * Loads loading-screen entries, each with an image number, a text and a seconds value. It picks
 * one at random, optionally leaving out one image.
 */
using System.Collections.Generic;
using System.Linq;

namespace VelteRo {
	public class MLoading {
		public MLoading() {
		}
		public List<One> list { get; private set; }
		public static MLoading Create() {
			CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.loadingCsv));
			MLoading mgr = new MLoading();
			mgr.list = new List<One>();
			for (int i = 0; i < csv.Count(); i++) {
				mgr.list.Add(new One(csv, i));
			}
			return mgr;
		}
		/// <summary>
		/// Returns null for an empty list. Otherwise it passes 0 and the last index to
		/// Util.RandInt.
		/// </summary>
		public One Random() {
			if(0 >= list.Count) {
				return null;
			}
			return list[Util.RandInt(0, list.Count - 1)];
		}
		/// <summary>
		/// Drops the entries whose image equals image_id before picking. Returns null when the list
		/// is empty or every entry has that image.
		/// </summary>
		public One Random(int image_id) {
			var slist = list.Where(s=>s.image != image_id).ToList();
			if(0 >= slist.Count) {
				return null;
			}
			return slist[Util.RandInt(0, slist.Count - 1)];
		}
		public class One {
			public One(CsvLeader csv, int line) {
				image = csv.GetInt(line, "image");
				text = csv.GetString(line, "text");
				second = csv.GetFloat(line, "second");
			}
			public int image { get; private set; }
			public string text { get; private set; }
			public float second { get; private set; }
		}
	}
}
