// Stand-in for LitJson.JsonMapper: JSON text to objects and back, done with System.Text.Json.
using System.Text.Json;

namespace LitJson
{
    public static class JsonMapper
    {
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions { IncludeFields = true };

        public static T ToObject<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, _options);
        }

        public static string ToJson(object value)
        {
            return JsonSerializer.Serialize(value, _options);
        }
    }
}
