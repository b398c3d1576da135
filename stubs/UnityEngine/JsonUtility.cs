// Stand-in for Unity's UnityEngine.JsonUtility: reads public instance fields, over System.Text.Json.
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, Options); }
    }
}
