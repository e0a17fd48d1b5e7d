// Stand-in for UnityEngine's PlayerPrefs (Unity engine): string, int and float values by key, kept in
// the file "playerprefs.txt" in Application.persistentDataPath. Read on first use; written on every
// change and on Save.

namespace UnityEngine
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Text;

	/// <summary>
	/// Holds int, float and string values in one lazily loaded dictionary, saved one per line as a
	/// kind letter, an escaped key and an escaped value, separated by tabs.
	/// </summary>
	public static class PlayerPrefs
	{
		const string FileName = "playerprefs.txt";

		static Dictionary<string, object> values;

		internal static void ClearCache()
		{
			values = null;
		}

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, FileName); }
		}

		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null)
				{
					values = new Dictionary<string, object>();
					if (File.Exists(FilePath))
					{
						foreach (string line in File.ReadAllLines(FilePath))
						{
							string[] parts = line.Split('\t');
							if (parts.Length != 3)
								continue;
							string key = Unescape(parts[1]);
							string raw = Unescape(parts[2]);
							if (parts[0] == "i")
								values[key] = int.Parse(raw, CultureInfo.InvariantCulture);
							else if (parts[0] == "f")
								values[key] = float.Parse(raw, CultureInfo.InvariantCulture);
							else
								values[key] = raw;
						}
					}
				}
				return values;
			}
		}

		/// <summary>
		/// Each setter rewrites the whole file at once, whereas Unity keeps changes in memory until
		/// Save or application quit.
		/// </summary>
		public static void SetInt(string key, int value) { Values[key] = value; Save(); }
		public static void SetFloat(string key, float value) { Values[key] = value; Save(); }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; Save(); }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static string GetString(string key) { return GetString(key, ""); }

		public static int GetInt(string key, int defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
		}

		public static string GetString(string key, string defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void Save()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> pair in Values)
			{
				string kind = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
				string raw = pair.Value is float ? ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
				sb.Append(kind).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(raw)).Append('\n');
			}
			File.WriteAllText(FilePath, sb.ToString());
		}

		static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					char c = s[++i];
					sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
				}
				else
				{
					sb.Append(s[i]);
				}
			}
			return sb.ToString();
		}
	}
}
