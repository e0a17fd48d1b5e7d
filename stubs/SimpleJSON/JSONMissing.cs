// Part of the SimpleJSON stand-in (the SimpleJSON library): what a lookup of an absent key or index
// returns.
using System.Text;

namespace SimpleJSON
{
	/// <summary>
	/// An absent member. It equals null and reads as "" / 0 / false. Writing into it (a member, an
	/// item, AsObject or AsArray) creates an object or array and stores it in the parent under the
	/// looked-up key, so node["a"]["b"] = x works when "a" was absent.
	/// </summary>
	internal class JSONMissing : JSONNode
	{
		private JSONNode parent;
		private string key;
		private JSONNode created;

		internal JSONMissing(JSONNode parent, string key)
		{
			this.parent = parent;
			this.key = key;
		}

		internal override bool IsNullLike
		{
			get { return (object)created == null; }
		}

		private JSONNode Create(JSONNode container)
		{
			if ((object)created == null)
			{
				created = container;
				if ((object)parent != null && key != null)
				{
					parent[key] = created;
				}
			}
			return created;
		}

		public override JSONNode this[string childKey]
		{
			get
			{
				if ((object)created != null)
				{
					return created[childKey];
				}
				return new JSONMissing(this, childKey);
			}
			set { Create(new JSONClass())[childKey] = value; }
		}

		public override JSONNode this[int index]
		{
			get
			{
				if ((object)created != null)
				{
					return created[index];
				}
				return new JSONMissing(null, null);
			}
			set { Create(new JSONArray())[index] = value; }
		}

		public override string Value
		{
			get { return (object)created != null ? created.Value : string.Empty; }
			set { Create(new JSONData(value)).Value = value; }
		}

		public override int Count
		{
			get { return (object)created != null ? created.Count : 0; }
		}

		public override void Add(string childKey, JSONNode item)
		{
			Create(new JSONClass()).Add(childKey, item);
		}

		public override void Add(JSONNode item)
		{
			Create(new JSONArray()).Add(item);
		}

		public override JSONClass AsObject
		{
			get { return Create(new JSONClass()) as JSONClass; }
		}

		public override JSONArray AsArray
		{
			get { return Create(new JSONArray()) as JSONArray; }
		}

		internal override void WriteTo(StringBuilder sb)
		{
			if ((object)created != null)
			{
				created.WriteTo(sb);
			}
			else
			{
				sb.Append("null");
			}
		}
	}
}
