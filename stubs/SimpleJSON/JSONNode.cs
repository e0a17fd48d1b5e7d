// Stand-in for SimpleJSON's JSONNode (the SimpleJSON library): the base of every JSON value, with the
// indexers, conversions and null behaviour the game's scripts use.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	/// <summary>
	/// A JSON value. Looking up a key or index that is not there gives a placeholder that compares
	/// equal to null, reads as "" / 0 / false, and turns into a real object or array in its parent
	/// as soon as something is written into it.
	/// </summary>
	public abstract class JSONNode
	{
		public virtual JSONNode this[string key]
		{
			get { return new JSONMissing(this, key); }
			set { }
		}

		public virtual JSONNode this[int index]
		{
			get { return new JSONMissing(null, null); }
			set { }
		}

		/// <summary>The text of a leaf; "" for objects, arrays and missing values.</summary>
		public virtual string Value
		{
			get { return string.Empty; }
			set { }
		}

		public virtual int Count
		{
			get { return 0; }
		}

		public virtual IEnumerable<JSONNode> Childs
		{
			get { yield break; }
		}

		public virtual void Add(string key, JSONNode item)
		{
		}

		public virtual void Add(JSONNode item)
		{
		}

		/// <summary>True for a missing value and for a JSON null.</summary>
		internal virtual bool IsNullLike
		{
			get { return false; }
		}

		public virtual JSONClass AsObject
		{
			get { return this as JSONClass; }
		}

		public virtual JSONArray AsArray
		{
			get { return this as JSONArray; }
		}

		public int AsInt
		{
			get
			{
				int i;
				if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
				{
					return i;
				}
				double d;
				if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d >= int.MinValue && d <= int.MaxValue)
				{
					return (int)d;
				}
				return 0;
			}
		}

		public long AsLong
		{
			get
			{
				long l;
				if (long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
				{
					return l;
				}
				double d;
				if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d >= long.MinValue && d <= long.MaxValue)
				{
					return (long)d;
				}
				return 0L;
			}
		}

		public float AsFloat
		{
			get
			{
				float f;
				return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f;
			}
		}

		public double AsDouble
		{
			get
			{
				double d;
				return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0.0;
			}
		}

		/// <summary>"true"/"false" in any case, or a number (non-zero is true); anything else is false.</summary>
		public bool AsBool
		{
			get
			{
				string v = Value;
				bool b;
				if (bool.TryParse(v, out b))
				{
					return b;
				}
				double d;
				if (double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				{
					return d != 0.0;
				}
				return false;
			}
		}

		public static JSONNode Parse(string text)
		{
			return JSON.Parse(text);
		}

		/// <summary>Compact JSON text of this value.</summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			WriteTo(sb);
			return sb.ToString();
		}

		internal abstract void WriteTo(StringBuilder sb);

		internal static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				default:
					if (c < 0x20)
					{
						sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
					}
					else
					{
						sb.Append(c);
					}
					break;
				}
			}
			sb.Append('"');
		}

		/// <summary>A string becomes a string leaf; a null string becomes a JSON null.</summary>
		public static implicit operator JSONNode(string s)
		{
			return s == null ? JSONData.MakeNull() : new JSONData(s);
		}

		/// <summary>null for a missing value or a JSON null, the text of a leaf, the JSON text of an object or array.</summary>
		public static implicit operator string(JSONNode node)
		{
			if ((object)node == null || node.IsNullLike)
			{
				return null;
			}
			if (node is JSONData)
			{
				return node.Value;
			}
			return node.ToString();
		}

		/// <summary>A node equals null when it is missing or a JSON null; otherwise equality is identity.</summary>
		public static bool operator ==(JSONNode a, object b)
		{
			bool aNull = (object)a == null || a.IsNullLike;
			JSONNode bNode = b as JSONNode;
			bool bNull = b == null || ((object)bNode != null && bNode.IsNullLike);
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(JSONNode a, object b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return this == obj;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
