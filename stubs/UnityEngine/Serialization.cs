// Stand-in for Unity's serializer as Instantiate uses it (Unity is not on this machine): each
// component is a new instance with its serialized fields copied; references into the cloned
// hierarchy point at the clones; UnityEvents are new instances (the initialiser's, else a new one),
// without run-time listeners.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    static class Serialization
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var pairs = new List<(Component from, Component to)>();
            GameObject clone = CloneObjects(source, null, map, pairs);
            foreach (var (from, to) in pairs)
            {
                (from as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                CopyFields(from, to, from.GetType(), from is Transform ? typeof(Transform) : typeof(Component), map);
                (to as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            }
            return clone;
        }

        static GameObject CloneObjects(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var st = source.transform;
            var t = (Transform)Activator.CreateInstance(st.GetType(), true);
            var go = new GameObject(source.name, t) { layer = source.layer, tag = source.tag };
            if (!source.activeSelf) go.SetActive(false);
            map[source] = go;
            map[st] = t;
            t.SetParentRaw(parent);
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            pairs.Add((st, t));
            foreach (var c in source.components.ToArray())
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in st.children.ToArray())
                CloneObjects(child.gameObject, t, map, pairs);
            return go;
        }

        internal static Object CloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            // Every field is copied as it stands, including private and unserialized ones, so
            // arrays and lists are shared with the original. Unity's Instantiate of a script asset
            // copies only serialized data, into arrays of its own.
            CopyFields(original, copy, original.GetType(), typeof(Object), new Dictionary<Object, Object>(), true);
            return copy;
        }

        static void CopyFields(object from, object to, Type type, Type stop, Dictionary<Object, Object> map, bool all = false)
        {
            for (var t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    if (!all && !IsSerialized(f)) continue;
                    // The source's event is never copied, so persistent listeners set on it are
                    // lost as well. Unity's Instantiate keeps persistent listeners and drops only
                    // the run-time ones.
                    if (typeof(UnityEventBase).IsAssignableFrom(f.FieldType))
                    {
                        if (f.GetValue(to) == null) f.SetValue(to, Activator.CreateInstance(f.FieldType, true));
                        continue;
                    }
                    if (f.IsInitOnly && !all) continue;
                    f.SetValue(to, all ? f.GetValue(from) : Copy(f.GetValue(from), f.FieldType, map));
                }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsNotSerialized || f.IsLiteral) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return IsSerializable(f.FieldType);
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // An array of arrays, or a List of arrays, passes this check and is copied. Unity's
            // serializer skips jagged arrays and nested containers.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsGenericType || t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsSerializable || (t.IsValueType && t.Namespace == "UnityEngine");
        }

        static object Copy(object value, Type type, Dictionary<Object, Object> map)
        {
            if (value == null)
            {
                if (type == typeof(string)) return "";
                if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
                if (typeof(Object).IsAssignableFrom(type)) return null;
                return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true) : null;
            }
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (type.IsPrimitive || type.IsEnum || value is string) return value;
            if (value is Array arr)
            {
                var e = type.GetElementType();
                var a = Array.CreateInstance(e, arr.Length);
                for (int i = 0; i < arr.Length; i++) a.SetValue(Copy(arr.GetValue(i), e, map), i);
                return a;
            }
            if (value is IList list && type.IsGenericType)
            {
                var e = type.GetGenericArguments()[0];
                var l = (IList)Activator.CreateInstance(type);
                foreach (var item in list) l.Add(Copy(item, e, map));
                return l;
            }
            object copy = type.IsValueType ? value : Activator.CreateInstance(value.GetType(), true);
            if (type.IsValueType && type.Namespace == "UnityEngine") return value;
            CopyFields(value, copy, value.GetType(), typeof(object), map);
            return copy;
        }
    }
}
