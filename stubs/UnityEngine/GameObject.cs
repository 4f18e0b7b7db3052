// Stand-in for UnityEngine.GameObject (Unity is not on this machine): components, activation and the
// messages that activation sends.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Every scene object registers itself in the static list all, which Find, the tag searches and
    /// EngineLoop's frame walk all read. Activation changes walk the child tree through
    /// ActivateTree and DeactivateTree, which call each component's activation hooks. DestroyNow
    /// tears down the children first.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad;
        bool active = true, asset;

        public Transform transform { get; private set; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public GameObject gameObject => this;
        /// <summary>
        /// An object not kept on load always reports the active scene, whichever scene built it. In
        /// Unity, an object belongs to the scene it was created in.
        /// </summary>
        public Scene scene => keptOnLoad ? Scene.dontDestroy : SceneManager.GetActiveScene();

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            all.Add(this);
            Type tt = types.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            transform = (Transform)Create(tt);
            foreach (var t in types)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal GameObject(string name, Transform t)
        {
            this.name = name;
            all.Add(this);
            transform = t;
            t.gameObject = this;
            components.Add(t);
        }

        Component Create(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && !asset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        // Searches of a prefab asset see its active objects, as in Unity.
        bool searchable => active && !destroyed && (asset || transform.parent == null || transform.parent.gameObject.searchable);

        // Makes this tree a prefab asset, as Resources holds it: out of the scene, never woken, active
        // itself so that Instantiate makes active copies. Built inactive, so that it never woke.
        internal void MakeAsset()
        {
            asset = active = true;
            foreach (var t in transform.GetComponentsInChildren<Transform>(true)) all.Remove(t.gameObject);
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool wasActive = activeInHierarchy;
            if (!value)
            {
                if (wasActive) DeactivateTree();
                active = false;
            }
            else
            {
                active = true;
                if (activeInHierarchy) ActivateTree();
            }
        }

        // Awake (first time) and OnEnable for every enabled component in this now-active tree.
        internal void ActivateTree()
        {
            foreach (var c in components.ToArray())
                if (!c.destroyed && activeInHierarchy) c.OnBecameActive();
            foreach (var child in transform.children.ToArray())
                if (child.gameObject.active) child.gameObject.ActivateTree();
        }

        internal void DeactivateTree()
        {
            foreach (var child in transform.children.ToArray())
                if (child.gameObject.active) child.gameObject.DeactivateTree();
            foreach (var c in components.ToArray())
                if (!c.destroyed) c.OnBecameInactive();
        }

        /// <summary>
        /// Only compares strings. Unity reports an error for a tag that is not defined, and here
        /// such a tag simply matches nothing.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(transform)) return transform;
                var t = (Transform)Activator.CreateInstance(type, true);
                t.gameObject = this;
                transform.ReplaceWith(t);
                components[components.IndexOf(transform)] = t;
                transform = t;
                return t;
            }
            var c = Create(type);
            if (activeInHierarchy) c.OnBecameActive();
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public Component GetComponent(string type) => components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => InChildren(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => InChildren(type, includeInactive).ToArray();

        internal IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !searchable) yield break;
            foreach (var c in GetComponents(type)) yield return c;
            foreach (var child in transform.children.ToArray())
                foreach (var c in child.gameObject.InChildren(type, includeInactive)) yield return c;
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive = false) => InParent(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => InParent(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) => InParent(type, includeInactive).ToArray();

        IEnumerable<Component> InParent(Type type, bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.GetComponents(type)) yield return c;
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null);
        public void SendMessage(string methodName, object value)
        {
            // A name that no component answers is silently ignored. Unity's SendMessage reports a
            // missing receiver as an error by default.
            foreach (var c in components.OfType<MonoBehaviour>().ToArray()) EngineLoop.Call(c, methodName, value);
        }

        public static GameObject Find(string name)
        {
            foreach (var go in all.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (name.Contains("/"))
                {
                    string path = name.TrimStart('/');
                    if (go.transform.parent == null && path.StartsWith(go.name + "/"))
                    {
                        var t = go.transform.Find(path.Substring(go.name.Length + 1));
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                }
                else if (go.name == name) return go;
            }
            return null;
        }
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject[] FindGameObjectsWithTag(string tag) => all.Where(g => !g.destroyed && g.activeInHierarchy && g.tag == tag).ToArray();

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyNow();
            bool wasActive = activeInHierarchy;
            foreach (var c in components.ToArray()) c.Teardown(wasActive);
            transform.SetParentRaw(null);
            destroyed = true;
            all.Remove(this);
        }
    }
}
