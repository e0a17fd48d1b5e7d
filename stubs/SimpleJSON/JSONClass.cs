// Stand-in for SimpleJSON's JSONClass (the SimpleJSON library): a JSON object.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	/// <summary>
	/// A JSON object. m_Dict holds the members in the order they were added (members are never
	/// removed, so the dictionary keeps that order); adding an existing key replaces its value in place.
	/// </summary>
	public class JSONClass : JSONNode
	{
		public Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();

		public override JSONNode this[string key]
		{
			get
			{
				JSONNode node;
				if (key != null && m_Dict.TryGetValue(key, out node))
				{
					return node;
				}
				return new JSONMissing(this, key);
			}
			set
			{
				Add(key, value);
			}
		}

		/// <summary>The member at that position, in insertion order.</summary>
		public override JSONNode this[int index]
		{
			get
			{
				if (index >= 0 && index < m_Dict.Count)
				{
					int i = 0;
					foreach (JSONNode node in m_Dict.Values)
					{
						if (i == index)
						{
							return node;
						}
						i++;
					}
				}
				return new JSONMissing(null, null);
			}
			set
			{
				if (index >= 0 && index < m_Dict.Count)
				{
					string key = null;
					int i = 0;
					foreach (string k in m_Dict.Keys)
					{
						if (i == index)
						{
							key = k;
							break;
						}
						i++;
					}
					m_Dict[key] = value ?? JSONData.MakeNull();
				}
				else
				{
					Add(value);
				}
			}
		}

		public override int Count
		{
			get { return m_Dict.Count; }
		}

		public override IEnumerable<JSONNode> Childs
		{
			get
			{
				foreach (JSONNode node in m_Dict.Values)
				{
					yield return node;
				}
			}
		}

		public override void Add(string key, JSONNode item)
		{
			if (key == null)
			{
				Add(item);
				return;
			}
			m_Dict[key] = item ?? JSONData.MakeNull();
		}

		/// <summary>Adds under the first free numeric key ("0", "1", ...).</summary>
		public override void Add(JSONNode item)
		{
			int n = m_Dict.Count;
			while (m_Dict.ContainsKey(n.ToString(CultureInfo.InvariantCulture)))
			{
				n++;
			}
			m_Dict[n.ToString(CultureInfo.InvariantCulture)] = item ?? JSONData.MakeNull();
		}

		internal override void WriteTo(StringBuilder sb)
		{
			sb.Append('{');
			bool first = true;
			foreach (KeyValuePair<string, JSONNode> pair in m_Dict)
			{
				if (!first)
				{
					sb.Append(',');
				}
				first = false;
				WriteString(sb, pair.Key);
				sb.Append(':');
				pair.Value.WriteTo(sb);
			}
			sb.Append('}');
		}
	}
}
