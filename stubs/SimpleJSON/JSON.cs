// Stand-in for SimpleJSON's JSON (the SimpleJSON library): the static parser entry.
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	/// <summary>
	/// Parses JSON text into nodes. Text that is null, empty or not valid JSON gives null (no
	/// exception), so callers test the result for null.
	/// </summary>
	public static class JSON
	{
		public static JSONNode Parse(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}
			Reader reader = new Reader(text);
			JSONNode result;
			if (!reader.ReadValue(out result))
			{
				return null;
			}
			reader.SkipSpace();
			return reader.AtEnd ? result : null;
		}

		private class Reader
		{
			private const int MAX_DEPTH = 512;

			private string s;
			private int pos;
			private int depth;

			public Reader(string text)
			{
				s = text;
			}

			public bool AtEnd
			{
				get { return pos >= s.Length; }
			}

			public void SkipSpace()
			{
				while (pos < s.Length && (s[pos] == ' ' || s[pos] == '\t' || s[pos] == '\n' || s[pos] == '\r' || s[pos] == '\uFEFF'))
				{
					pos++;
				}
			}

			public bool ReadValue(out JSONNode node)
			{
				node = null;
				SkipSpace();
				if (AtEnd)
				{
					return false;
				}
				char c = s[pos];
				if (c == '{')
				{
					return ReadObject(out node);
				}
				if (c == '[')
				{
					return ReadArray(out node);
				}
				if (c == '"')
				{
					string str;
					if (!ReadString(out str))
					{
						return false;
					}
					node = new JSONData(str);
					return true;
				}
				if (ReadWord("true"))
				{
					node = JSONData.MakeBool(true);
					return true;
				}
				if (ReadWord("false"))
				{
					node = JSONData.MakeBool(false);
					return true;
				}
				if (ReadWord("null"))
				{
					node = JSONData.MakeNull();
					return true;
				}
				return ReadNumber(out node);
			}

			private bool ReadWord(string word)
			{
				if (string.CompareOrdinal(s, pos, word, 0, word.Length) == 0)
				{
					pos += word.Length;
					return true;
				}
				return false;
			}

			private bool ReadObject(out JSONNode node)
			{
				node = null;
				// Nesting deeper than 512 objects or arrays fails the whole parse here, so Parse
				// gives null. SimpleJSON walks the text with its own stack and sets no such limit.
				if (++depth > MAX_DEPTH)
				{
					return false;
				}
				JSONClass obj = new JSONClass();
				pos++;
				SkipSpace();
				if (!AtEnd && s[pos] == '}')
				{
					pos++;
					depth--;
					node = obj;
					return true;
				}
				while (true)
				{
					SkipSpace();
					string key;
					if (AtEnd || s[pos] != '"' || !ReadString(out key))
					{
						return false;
					}
					SkipSpace();
					if (AtEnd || s[pos] != ':')
					{
						return false;
					}
					pos++;
					JSONNode value;
					if (!ReadValue(out value))
					{
						return false;
					}
					obj.Add(key, value);
					SkipSpace();
					if (AtEnd)
					{
						return false;
					}
					if (s[pos] == ',')
					{
						pos++;
						continue;
					}
					if (s[pos] == '}')
					{
						pos++;
						depth--;
						node = obj;
						return true;
					}
					return false;
				}
			}

			private bool ReadArray(out JSONNode node)
			{
				node = null;
				if (++depth > MAX_DEPTH)
				{
					return false;
				}
				JSONArray arr = new JSONArray();
				pos++;
				SkipSpace();
				if (!AtEnd && s[pos] == ']')
				{
					pos++;
					depth--;
					node = arr;
					return true;
				}
				while (true)
				{
					JSONNode value;
					if (!ReadValue(out value))
					{
						return false;
					}
					arr.Add(value);
					SkipSpace();
					if (AtEnd)
					{
						return false;
					}
					if (s[pos] == ',')
					{
						pos++;
						continue;
					}
					if (s[pos] == ']')
					{
						pos++;
						depth--;
						node = arr;
						return true;
					}
					return false;
				}
			}

			private bool ReadString(out string str)
			{
				str = null;
				pos++;
				StringBuilder sb = new StringBuilder();
				while (pos < s.Length)
				{
					char c = s[pos++];
					if (c == '"')
					{
						str = sb.ToString();
						return true;
					}
					if (c != '\\')
					{
						if (c < 0x20)
						{
							return false;
						}
						sb.Append(c);
						continue;
					}
					if (pos >= s.Length)
					{
						return false;
					}
					char e = s[pos++];
					switch (e)
					{
					case '"': sb.Append('"'); break;
					case '\\': sb.Append('\\'); break;
					case '/': sb.Append('/'); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'u':
						int code;
						if (pos + 4 > s.Length || !int.TryParse(s.Substring(pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
						{
							return false;
						}
						sb.Append((char)code);
						pos += 4;
						break;
					default:
						return false;
					}
				}
				return false;
			}

			private bool ReadNumber(out JSONNode node)
			{
				node = null;
				int start = pos;
				if (pos < s.Length && s[pos] == '-')
				{
					pos++;
				}
				int digits = CountDigits();
				// Numbers must follow strict JSON syntax here. For example, 01, a bare minus, 1.
				// or 1e all fail, and Parse gives null. SimpleJSON collects such tokens without
				// checking their number syntax.
				if (digits == 0 || (digits > 1 && s[pos - digits] == '0'))
				{
					return false;
				}
				if (pos < s.Length && s[pos] == '.')
				{
					pos++;
					if (CountDigits() == 0)
					{
						return false;
					}
				}
				if (pos < s.Length && (s[pos] == 'e' || s[pos] == 'E'))
				{
					pos++;
					if (pos < s.Length && (s[pos] == '+' || s[pos] == '-'))
					{
						pos++;
					}
					if (CountDigits() == 0)
					{
						return false;
					}
				}
				node = JSONData.MakeNumber(s.Substring(start, pos - start));
				return true;
			}

			private int CountDigits()
			{
				int n = 0;
				while (pos < s.Length && s[pos] >= '0' && s[pos] <= '9')
				{
					pos++;
					n++;
				}
				return n;
			}
		}
	}
}
