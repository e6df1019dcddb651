// Stand-in for Facebook.MiniJSON: JSON text to and from Dictionary<string, object>, List<object>, string, long, double, bool and null.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Facebook.MiniJSON
{
	public static class Json
	{
		// Null when the text is not JSON.
		public static object Deserialize(string json)
		{
			try
			{
				using (JsonDocument _document = JsonDocument.Parse(json))
				{
					return Value(_document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static string Serialize(object obj)
		{
			return JsonSerializer.Serialize(obj);
		}

		private static object Value(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					return element.EnumerateObject().ToDictionary(p => p.Name, p => Value(p.Value));
				case JsonValueKind.Array:
					return element.EnumerateArray().Select(Value).ToList();
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					long _whole;
					return element.TryGetInt64(out _whole) ? (object)_whole : element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}
