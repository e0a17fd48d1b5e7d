// Stand-in for Prime31's JsonExtensions (Prime31 plugins' JSON helpers): turns a list into JSON text.
using System.Collections;
using System.Text.Json;

namespace Prime31
{
	/// <summary>
	/// JSON writing used to save pending purchases: objects become their public fields.
	/// </summary>
	public static class JsonExtensions
	{
		private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

		public static string toJson(IList list)
		{
			if (list == null)
			{
				return "null";
			}
			return JsonSerializer.Serialize(list, list.GetType(), options);
		}
	}
}
