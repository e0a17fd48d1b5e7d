// Stand-in for SimpleJSON's JSONArray (the SimpleJSON library): a JSON array.
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
	/// <summary>
	/// A JSON array. Reading past the end gives a missing value (equal to null); foreach walks the
	/// items.
	/// </summary>
	public class JSONArray : JSONNode, IEnumerable<JSONNode>
	{
		private List<JSONNode> items = new List<JSONNode>();

		public override JSONNode this[int index]
		{
			get
			{
				if (index >= 0 && index < items.Count)
				{
					return items[index];
				}
				return new JSONMissing(null, null);
			}
			set
			{
				if (index >= 0 && index < items.Count)
				{
					items[index] = value ?? JSONData.MakeNull();
				}
				else
				{
					Add(value);
				}
			}
		}

		/// <summary>Arrays have no keys: reading gives a missing value, writing appends.</summary>
		public override JSONNode this[string key]
		{
			get { return new JSONMissing(null, null); }
			set { Add(value); }
		}

		public override int Count
		{
			get { return items.Count; }
		}

		public override IEnumerable<JSONNode> Childs
		{
			get
			{
				foreach (JSONNode node in items)
				{
					yield return node;
				}
			}
		}

		public override void Add(string key, JSONNode item)
		{
			Add(item);
		}

		public override void Add(JSONNode item)
		{
			items.Add(item ?? JSONData.MakeNull());
		}

		public IEnumerator<JSONNode> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}

		internal override void WriteTo(StringBuilder sb)
		{
			sb.Append('[');
			for (int i = 0; i < items.Count; i++)
			{
				if (i > 0)
				{
					sb.Append(',');
				}
				items[i].WriteTo(sb);
			}
			sb.Append(']');
		}
	}
}
