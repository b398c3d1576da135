// Stand-in for Unity's UnityEngine.JsonUtility: public instance fields only, over System.Text.Json.
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Compact = MakeOptions(false);
        private static readonly JsonSerializerOptions Pretty = MakeOptions(true);

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? Pretty : Compact);
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (string.IsNullOrWhiteSpace(json)) return null;
            JsonNode node = JsonNode.Parse(json);
            DropNulls(node); // a JSON null leaves the field's default, as Unity does
            return node == null ? null : node.Deserialize(type, Compact);
        }

        private static void DropNulls(JsonNode node)
        {
            if (node is JsonObject o)
            {
                var names = new System.Collections.Generic.List<string>();
                foreach (var kv in o) { if (kv.Value == null) names.Add(kv.Key); else DropNulls(kv.Value); }
                foreach (string name in names) o.Remove(name);
            }
            else if (node is JsonArray a)
            {
                foreach (JsonNode item in a) DropNulls(item);
            }
        }

        private static JsonSerializerOptions MakeOptions(bool indented)
        {
            var resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(FieldsOnly);
            return new JsonSerializerOptions
            {
                IncludeFields = true,
                WriteIndented = indented,
                IndentSize = 4,
                UnmappedMemberHandling = System.Text.Json.Serialization.JsonUnmappedMemberHandling.Skip,
                TypeInfoResolver = resolver,
            };
        }

        // Unity serializes public fields, not properties, and skips [NonSerialized] fields.
        private static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                if (!(info.Properties[i].AttributeProvider is FieldInfo field) || field.IsDefined(typeof(NonSerializedAttribute), false))
                    info.Properties.RemoveAt(i);
            }
        }
    }
}
