// Stand-in for UnityEngine.Resources (Unity is not on this machine). Art is not here: a missing asset
// is a blank placeholder of the asked type. Prefabs are scene data: they are what the host or a test
// registered with EngineLoop.RegisterResource, else Load gives null and LoadAll nothing. Paths match
// whatever their case, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly List<(string path, Object asset)> registered = new List<(string, Object)>();
        static readonly Dictionary<(string, Type), Object> blanks = new Dictionary<(string, Type), Object>();

        static bool IsPrefab(Type t) => t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) || t == typeof(Object);

        static Object AssetOf(Object o, Type type)
        {
            if (type.IsInstanceOfType(o)) return o;
            return o is GameObject go && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            foreach (var r in registered)
                if (r.path.Equals(path, StringComparison.OrdinalIgnoreCase) && r.asset != null && AssetOf(r.asset, type) is Object found) return found;
            if (IsPrefab(type) || type.IsAbstract) return null;
            if (!blanks.TryGetValue((path, type), out var blank) || blank == null)
            {
                blank = (Object)Activator.CreateInstance(type, true);
                blank.name = path.Substring(path.LastIndexOf('/') + 1);
                blanks[(path, type)] = blank;
            }
            return blank;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type type)
        {
            string folder = path.TrimEnd('/');
            return registered
                .Where(r => r.asset != null && (folder == "" || r.path.Equals(folder, StringComparison.OrdinalIgnoreCase) || r.path.StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase)))
                .Select(r => AssetOf(r.asset, type)).Where(a => a != null).ToArray();
        }
    }
}
