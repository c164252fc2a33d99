// Stand-in for JsonFx (JsonFx.Json.JsonReader/JsonWriter): JSON text from and to objects, handed on to
// System.Text.Json with public fields included and enums written by name.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JsonFx.Json
{
	public class JsonReader
	{
		public static T Deserialize<T>(string value)
		{
			if (string.IsNullOrEmpty(value)) return default(T);
			return JsonSerializer.Deserialize<T>(value, JsonWriter.Options);
		}
	}

	public class JsonWriter
	{
		internal static readonly JsonSerializerOptions Options = new JsonSerializerOptions
		{
			IncludeFields = true,
			NumberHandling = JsonNumberHandling.AllowReadingFromString,
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
			Converters = { new JsonStringEnumConverter() }
		};

		public static string Serialize(object value)
		{
			return JsonSerializer.Serialize(value, value == null ? typeof(object) : value.GetType(), Options);
		}
	}
}
