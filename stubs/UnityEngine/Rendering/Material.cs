// Stand-in for Unity's materials and shaders (Unity is not on this machine): named properties are
// held; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

        // Every shader the game names is taken to be there.
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out var s) || s == null) found[name] = s = new Shader { name = name };
            return s;
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }

        public static void SetGlobalFloat(string name, float value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalVector(string name, Vector4 value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalMatrix(string name, Matrix4x4 value) => globals[PropertyToID(name)] = value;
    }

    public class Material : Object
    {
        Dictionary<int, object> values = new Dictionary<int, object>();
        readonly HashSet<string> keywords = new HashSet<string>();

        Material() { }
        public Material(Shader shader) { }
        public Material(Material source)
        {
            name = source.name;
            values = new Dictionary<int, object>(source.values);
            keywords.UnionWith(source.keywords);
        }

        public Texture mainTexture
        {
            get => values.TryGetValue(Shader.PropertyToID("_MainTex"), out var v) ? v as Texture : null;
            set => SetTexture("_MainTex", value);
        }

        void Set(string name, object value) => values[Shader.PropertyToID(name)] = value;

        public void SetColor(string name, Color value) => Set(name, value);
        public void SetFloat(string name, float value) => Set(name, value);
        public void SetInt(string name, int value) => Set(name, (float)value);
        public void SetVector(string name, Vector4 value) => Set(name, value);
        public void SetTexture(string name, Texture value) => Set(name, value);

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);

        // Nothing is drawn, so the pass is always ready.
        public bool SetPass(int pass) => true;
    }

    // The game sets no values in its blocks; a renderer only keeps the block it is given.
    public sealed class MaterialPropertyBlock { }
}
