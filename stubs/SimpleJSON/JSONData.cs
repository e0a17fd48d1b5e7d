// Stand-in for SimpleJSON's JSONData (the SimpleJSON library): a leaf value (string, number, true/false
// or null).
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	/// <summary>
	/// A leaf. Numbers keep the text they were parsed or written with, so they round-trip; strings
	/// are written quoted and escaped.
	/// </summary>
	public class JSONData : JSONNode
	{
		private enum EKind
		{
			STRING,
			NUMBER,
			BOOL,
			NULL
		}

		private string text;
		private EKind kind;

		public JSONData(string value)
		{
			text = value ?? string.Empty;
			kind = EKind.STRING;
		}

		public JSONData(float value)
		{
			text = value.ToString("R", CultureInfo.InvariantCulture);
			kind = EKind.NUMBER;
		}

		public JSONData(double value)
		{
			text = value.ToString("R", CultureInfo.InvariantCulture);
			kind = EKind.NUMBER;
		}

		private JSONData(string value, EKind valueKind)
		{
			text = value;
			kind = valueKind;
		}

		internal static JSONData MakeNull()
		{
			return new JSONData(string.Empty, EKind.NULL);
		}

		internal static JSONData MakeBool(bool value)
		{
			return new JSONData(value ? "true" : "false", EKind.BOOL);
		}

		/// <summary>A number as it appeared in parsed text.</summary>
		internal static JSONData MakeNumber(string numberText)
		{
			return new JSONData(numberText, EKind.NUMBER);
		}

		internal override bool IsNullLike
		{
			get { return kind == EKind.NULL; }
		}

		/// <summary>Setting the value makes this a string leaf.</summary>
		public override string Value
		{
			get { return text; }
			set
			{
				text = value ?? string.Empty;
				kind = value == null ? EKind.NULL : EKind.STRING;
			}
		}

		internal override void WriteTo(StringBuilder sb)
		{
			switch (kind)
			{
			case EKind.STRING:
				WriteString(sb, text);
				break;
			case EKind.NULL:
				sb.Append("null");
				break;
			default:
				sb.Append(text);
				break;
			}
		}
	}
}
