// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity is not on this machine):
// Awake, OnEnable, Start, OnDisable and OnDestroy are sent by name, private ones included.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, enabledState, started;

        public GameObject gameObject { get => go; internal set => go = value; }
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }

        internal virtual bool IsEnabled => true;

        public bool CompareTag(string tag) => go.CompareTag(tag);
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public Component[] GetComponents(Type type) => go.GetComponents(type);
        public void GetComponents<T>(List<T> results) => go.GetComponents(results);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => go.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => go.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) => go.GetComponentsInParent(type, includeInactive);
        /// <summary>
        /// Unity also has SendMessage overloads taking SendMessageOptions, plus SendMessageUpwards
        /// and BroadcastMessage, which this stub lacks.
        /// </summary>
        public void SendMessage(string methodName) => go.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => go.SendMessage(methodName, value);

        // The object became active in the hierarchy, or this component was added to an active one.
        internal void OnBecameActive()
        {
            if (!awoken)
            {
                awoken = true;
                if (this is MonoBehaviour) EngineLoop.Call(this, "Awake");
                if (destroyed || !go.activeInHierarchy) return;
            }
            if (IsEnabled && !enabledState) SendEnable();
        }

        internal void OnBecameInactive()
        {
            if (enabledState) SendDisable();
        }

        internal void SendEnable()
        {
            enabledState = true;
            if (this is MonoBehaviour) EngineLoop.Call(this, "OnEnable");
        }

        internal void SendDisable()
        {
            enabledState = false;
            if (this is MonoBehaviour mb)
            {
                EngineLoop.Call(this, "OnDisable");
                EngineLoop.StopCoroutines(mb, null);
            }
        }

        internal override void DestroyNow()
        {
            if (this is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
            Teardown(go.activeInHierarchy);
        }

        internal void Teardown(bool wasActive)
        {
            if (destroyed) return;
            if (enabledState) SendDisable();
            if (awoken && this is MonoBehaviour) EngineLoop.Call(this, "OnDestroy");
            if (this is MonoBehaviour mb) EngineLoop.StopCoroutines(mb, null);
            destroyed = true;
            go.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        bool enabledFlag = true;

        internal override bool IsEnabled => enabledFlag;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (go == null || !go.activeInHierarchy || !awoken) return;
                if (value && !enabledState) SendEnable();
                else if (!value && enabledState) SendDisable0();
            }
        }

        // Disabling a behaviour sends OnDisable but leaves its coroutines running, as Unity does.
        void SendDisable0()
        {
            enabledState = false;
            if (this is MonoBehaviour) EngineLoop.Call(this, "OnDisable");
        }

        public bool isActiveAndEnabled => enabledState && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Unity also starts coroutines by method name through StartCoroutine(string); only the
        /// IEnumerator form exists here.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine);
        }

        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutines(this, routine);
        public void StopCoroutine(Coroutine routine) => EngineLoop.StopCoroutine(routine);
        public void StopAllCoroutines() => EngineLoop.StopCoroutines(this, null);

        public bool useGUILayout { get; set; } = true;

    }
}
