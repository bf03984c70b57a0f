using System;
using System.Collections.Generic;
using System.IO;

namespace RENNOTIA.Util
{
	/// <summary>
	/// Reads flat key=value lines (no sections); key and value are trimmed, lines without '=' and
	/// lines starting with ';' or '#' are skipped. Get returns null for a key the file lacks.
	/// </summary>
	public class IniParser
	{
		Dictionary<string, string> _values;

		public IniParser(string path, bool ignoreCase)
		{
			_values = new Dictionary<string, string>(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
			foreach (string line in File.ReadAllLines(path))
			{
				string l = line.Trim();
				int eq = l.IndexOf('=');
				if (eq <= 0 || l.StartsWith(";") || l.StartsWith("#"))
					continue;
				_values[l.Substring(0, eq).Trim()] = l.Substring(eq + 1).Trim();
			}
		}

		public string Get(string key)
		{
			string v;
			return _values.TryGetValue(key, out v) ? v : null;
		}
	}
}
