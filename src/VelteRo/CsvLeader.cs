/*
 * Parses CSV text whose first line gives column names into rows of string fields, then serves
 * typed lookups by row index and column name. Instances come only from Create, since the
 * constructor is private, and GetInt, GetFloat and GetBool all go through GetString.
 */
using System;
using System.Collections.Generic;

namespace VelteRo
{
	public class CsvLeader
	{
		private List<string> key_ = new List<string>();
		private List<List<string>> data_ = new List<List<string>>();
		
		private CsvLeader(){}

		public static CsvLeader Create(byte[] data)
		{
			return Create(Util.BytesToUTF8(data));
		}

		public static CsvLeader Create(string data)
		{
			if (data.StartsWith(ConstData.BOM)) {
                data = data.Replace( ConstData.BOM, string.Empty );
            }
			// Removing every '\r' first lets CRLF and LF text split the same way on '\n'. Each
			// comma starts a new field, with no quote handling.
			string[] lines = data.Replace( "\r", string.Empty ).Split( '\n' );

			if (lines.Length <= 0) {
				return null;
			}

			CsvLeader csv = new CsvLeader();

			string[] keys = lines[0].Split( ',' );

			foreach (string s in keys) {
				csv.key_.Add(s);
			}
			
			for (int i = 1; i < lines.Length; i++)
			{
				// Empty lines and lines starting with "//" are dropped, so row indices and Count
				// cover data rows only.
				if (string.Empty == lines[i])
				{
					continue;
				}
				if (lines[i].StartsWith("//"))
				{
					continue;
				}
				List<string> dataList = new List<string>();
				string[] datas = lines[i].Split( ',' );
				foreach (string s in datas) {
					dataList.Add(s);
				}
				csv.data_.Add(dataList);
			}
			return csv;
		}
		
		public int Count()
		{
			return data_.Count;
		}

		public bool GetBool(int line, string key)
		{
			return (0 != GetInt(line, key));
		}

		public int GetInt(int line, string key)
		{
			return Util.ParseInt(GetString(line , key));
		}

		public float GetFloat(int line, string key)
		{
			return Util.ParseFloat(GetString(line , key));
		}

		public string GetString(int line, string key)
		{
			if (line < 0 || data_.Count <= line) {
				return string.Empty;
			}
			// An unknown key, an out-of-range row or a row shorter than the header gives an empty
			// string. A duplicated header name resolves to its first column.
			int col = key_.IndexOf(key);
			if (0 <= col && col < data_[line].Count)
			{
				return data_[line][col];
			}
			return string.Empty;
		}
	}
}
