// Stand-in for CsvReader and CsvWriter of JouniHeikniemi.Tools.Strings, which no registry serves:
// rows of comma-separated fields, where a field holding a comma, a quote or a line break is
// quoted, its quotes doubled.
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace JouniHeikniemi.Tools.Strings
{
	public class CsvReader : IDisposable
	{
		private StreamReader reader;

		public CsvReader(string path)
		{
			reader = new StreamReader(path);
		}

		/// <summary>
		/// The next row's fields, or null at the end of the file.
		/// </summary>
		public string[] GetCsvLine()
		{
			if (reader.Peek() == -1)
				return null;
			ArrayList fields = new ArrayList();
			StringBuilder field = new StringBuilder();
			bool quoted = false;
			int c;
			while ((c = reader.Read()) != -1)
			{
				if (quoted)
				{
					if (c != '"')
						field.Append((char)c);
					else if (reader.Peek() == '"')
						field.Append((char)reader.Read());
					else
						quoted = false;
				}
				else if (c == '"')
					quoted = true;
				else if (c == ',')
				{
					fields.Add(field.ToString());
					field.Length = 0;
				}
				else if (c == '\n')
					break;
				else if (c != '\r')
					field.Append((char)c);
			}
			fields.Add(field.ToString());
			return (string[])fields.ToArray(typeof(string));
		}

		public void Dispose()
		{
			reader.Close();
		}
	}

	public class CsvWriter : StreamWriter
	{
		public CsvWriter(string path) : base(path)
		{
		}

		public CsvWriter(string path, bool append) : base(path, append)
		{
		}

		/// <summary>
		/// Writes one row.
		/// </summary>
		public void WriteFields(params object[] fields)
		{
			for (int i = 0; i < fields.Length; i++)
			{
				string text = Convert.ToString(fields[i]);
				if (text.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) != -1)
					text = "\"" + text.Replace("\"", "\"\"") + "\"";
				Write(i == 0 ? text : "," + text);
			}
			WriteLine();
		}
	}
}
