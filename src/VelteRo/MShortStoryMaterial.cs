/*
 * Loads the short story material CSV into a list in file order, one chara_image value per row.
 * There is no key or lookup method, so callers scan the list or index into it directly.
 */
using System;
using System.Collections.Generic;

namespace VelteRo
{
	public class MShortStoryMaterial
	{
		private MShortStoryMaterial()
		{
			list = new List<One>();
		}

		public List<One>	list {
			get;
			private set;
		}
		
		public static MShortStoryMaterial	Create()
		{
			CsvLeader			csv = CsvLeader.Create(Util.LoadCacheFile(FileName.shortStoryMaterialCsv));
			MShortStoryMaterial val    = new MShortStoryMaterial();
			for (int i = 0; i < csv.Count(); ++i) {
				val.list.Add(new One(csv, i));
			}
			return val;
		}

		public class	One
		{
			public One(CsvLeader csv, int line)
			{
				chara_image = csv.GetInt(line , "chara_image");
			}
			
			public int				chara_image { get; private set; }
		}
	}
}
