/*
 * Reads the hyphenation table from a cached CSV into a list, one entry per row: a label plus top
 * and bottom flags, each true when its column is positive. StoryUtil's checkJPHyphenationTop and
 * checkJPHyphenationBottom compare piece text against these labels.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VelteRo
{
	public class ScriptTextJPHyphenation {
		private ScriptTextJPHyphenation() { }
		public string label { get; private set; }
		public bool top { get; private set; }
		public bool bottom { get; private set; }

		public static List<ScriptTextJPHyphenation> create()
		{
			CsvLeader r = CsvLeader.Create(Util.LoadCacheFile(FileName.storyScriptTextJpHyphenationCsv));
			List<ScriptTextJPHyphenation> result = new List<ScriptTextJPHyphenation>();
			for (int i = 0; i < r.Count(); ++i)
			{
				ScriptTextJPHyphenation w = new ScriptTextJPHyphenation();
				w.label = r.GetString(i, "label");
				w.top = 0 < r.GetInt(i, "top");
				w.bottom = 0 < r.GetInt(i, "bottom");
				result.Add(w);
			}
			return result;
		}
	}
}
