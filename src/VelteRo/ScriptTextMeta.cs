/*
 * Reads label and meta pairs from a cached CSV, one entry per row, prefixing both with "color=",
 * the same form as the inside of a color tag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VelteRo
{
	public class ScriptTextMeta {
		private ScriptTextMeta() { }
		public string label { get; private set; }
		public string meta { get; private set; }

		public static List<ScriptTextMeta> create()
		{
			CsvLeader r = CsvLeader.Create(Util.LoadCacheFile(FileName.storyTextMetaCsv));
			List<ScriptTextMeta> result = new List<ScriptTextMeta>();
			for (int i = 0; i < r.Count(); ++i)
			{
				ScriptTextMeta w = new ScriptTextMeta();
				w.label = "color="+r.GetString(i, "label");
				w.meta = "color="+r.GetString(i, "meta");
				result.Add(w);
			}
			return result;
		}
	}
}
