// Stand-in for Unity's Instantiate: clones a whole hierarchy with its components' serialized fields,
// references into the original hierarchy pointing into the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, Tuple<Vector3, Quaternion> placement)
        {
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            // Anything that is neither a GameObject nor a Component, such as a ScriptableObject,
            // comes back as the same instance in this stub, unlike Unity, which returns a new
            // copy.
            if (sourceGo == null) return original;
            var map = new Dictionary<Object, Object>();
            GameObject root = null;
            EngineLoop.Build(() =>
            {
                root = CloneTree(sourceGo, map);
                root.name = sourceGo.name + "(Clone)";
                foreach (var pair in map)
                    if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
                if (parent != null) root.transform.SetParent(parent, false);
                if (placement != null) root.transform.SetPositionAndRotation(placement.Item1, placement.Item2);
            });
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            if (source.transform is RectTransform) go.AddComponent(typeof(RectTransform));
            go.layer = source.layer;
            go.tag = source.tag;
            go.activeSelfFlag = source.activeSelfFlag;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            if (source.transform is RectTransform srt)
            {
                var rt = (RectTransform)go.transform;
                rt.sizeDelta = srt.sizeDelta; rt.anchorMin = srt.anchorMin; rt.anchorMax = srt.anchorMax; rt.pivot = srt.pivot;
            }
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = go.AddComponentInternal(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                if (c is Collider col) ((Collider)copy).enabled = col.enabled;
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

        static bool Serialized(FieldInfo f, bool engineType)
        {
            if (f.IsStatic || f.IsNotSerialized || f.IsInitOnly) return false;
            if (engineType) return true;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return SerializableType(f.FieldType);
        }

        static bool SerializableType(Type t)
        {
            if (t.IsArray) return SerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            return t.IsValueType ? IsEngineType(t) || t.IsSerializable : t.IsSerializable || IsEngineType(t);
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (var f in t.GetFields(Fields))
                    if (Serialized(f, engine)) f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            // A null field holding a serializable plain class stays null in the clone here, while
            // Unity's serializer cannot keep null for such classes and gives the clone a fresh
            // instance.
            if (v == null) return null;
            var type = v.GetType();
            if (v is Object o) { Object m; return map.TryGetValue(o, out m) ? m : o; }
            if (type.IsPrimitive || type.IsEnum || v is string || type.IsValueType) return v;
            if (v is Delegate d)
            {
                Delegate result = null;
                foreach (var part in d.GetInvocationList())
                {
                    Object target; Object mapped = null;
                    target = part.Target as Object;
                    var copy = target != null && map.TryGetValue(target, out mapped) ? Delegate.CreateDelegate(part.GetType(), mapped, part.Method) : part;
                    result = Delegate.Combine(result, copy);
                }
                return result;
            }
            if (v is Array arr)
            {
                var copy = Array.CreateInstance(type.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            if (v is IDictionary dict)
            {
                var copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in dict) copy[e.Key] = CopyValue(e.Value, map);
                return copy;
            }
            if (!SerializableType(type)) return v;
            var clone = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                    if (!f.IsStatic) f.SetValue(clone, CopyValue(f.GetValue(v), map));
            return clone;
        }
    }
}
