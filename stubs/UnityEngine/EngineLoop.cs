// Stand-in-only (not part of Unity's API): plays the engine's part for the host and the tests. It
// steps frames (Start, FixedUpdate, Update, coroutines, LateUpdate, end of frame, deferred destroys,
// scene loads), sends messages by name, holds the log and the input state that Unity would read
// from devices.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public static readonly List<string> log = new List<string>();
        public static bool quitting { get; internal set; }

        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();

        // Registers what builds a scene's content when it is loaded by index or by name.
        public static void RegisterScene(int buildIndex, string name, Action build) => scenes[buildIndex] = (name, build);

        internal static bool FindScene(string name, out int index)
        {
            foreach (var s in scenes)
                if (s.Value.name == name) { index = s.Key; return true; }
            index = -1;
            return false;
        }
        internal static string SceneName(int index) => scenes.TryGetValue(index, out var s) ? s.name : null;
        internal static void BuildScene(int index)
        {
            if (scenes.TryGetValue(index, out var s) && s.build != null) s.build();
        }

        // A prefab or asset as the scene data would hold it, for Resources.Load/LoadAll by path; a prefab
        // leaves the scene (GameObject.MakeAsset).
        public static void RegisterResource(string path, Object asset)
        {
            ((asset as Component)?.gameObject ?? asset as GameObject)?.MakeAsset();
            Resources.registered.Add((path, asset));
        }

        // Input as the devices would set it; a key pressed before a Step is "down" during that frame.
        public static void Press(KeyCode key) => Input.Set(key, true);
        public static void Release(KeyCode key) => Input.Set(key, false);
        public static void SetAxis(string axis, float value) => Input.axes[axis] = value;
        public static void SetMousePosition(Vector3 position) => Input.mousePos = position;

        public static void Step() => Step(1f / 60f);

        public static void Step(float dt)
        {
            if (quitting) return;
            Time.Advance(dt);
            RunStarts();
            // Fixed steps catch up on elapsed time, with a small tolerance for float drift. With
            // fixedDeltaTime 0.02 and 1/30 s frames, the first frame (time 0.033) runs one step,
            // ending at fixedTime 0.02, and the next frame (0.067) runs two, ending at 0.04 and
            // 0.06. With a timeScale of zero, none run.
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f && Time.timeScale > 0)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixed = true;
                Broadcast("FixedUpdate");
                Time.inFixed = false;
                RunCoroutines(c => c.waitFor is WaitForFixedUpdate);
            }
            Broadcast("Update");
            RunCoroutines(c => !(c.waitFor is WaitForFixedUpdate) && !(c.waitFor is WaitForEndOfFrame));
            Broadcast("LateUpdate");
            // End-of-frame coroutines resume right after LateUpdate because nothing renders here.
            // Unity resumes them only after rendering.
            RunCoroutines(c => c.waitFor is WaitForEndOfFrame);
            RunDestroys();
            SceneManager.FinishLoad();
            Input.EndFrame();
        }

        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (float t = 0; t < seconds && !quitting; t += dt) Step(dt);
        }

        public static bool RunUntil(Func<bool> condition, float maxSeconds, float dt = 1f / 60f)
        {
            for (float t = 0; t < maxSeconds && !quitting; t += dt)
            {
                if (condition()) return true;
                Step(dt);
            }
            return condition();
        }

        // Destroys every object and clears time, input, log and registered scenes (between tests).
        public static void Reset()
        {
            foreach (var go in GameObject.all.ToArray())
                if (go.transform.parent == null) go.DestroyNow();
            GameObject.all.Clear();
            coroutines.Clear();
            destroys.Clear();
            scenes.Clear();
            Resources.registered.Clear();
            log.Clear();
            quitting = false;
            Time.Reset();
            Input.Reset();
            SceneManager.Reset();
        }

        // Scripts, and the stand-in's own behaviours that move with the frames (a NavMeshAgent).
        static IEnumerable<Behaviour> Live()
        {
            foreach (var go in GameObject.all.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.components.ToArray())
                    if (c is Behaviour b && !b.destroyed && b.enabledState && (b is MonoBehaviour || b.GetType().Assembly == typeof(EngineLoop).Assembly))
                        yield return b;
            }
        }

        static void RunStarts()
        {
            foreach (var mb in Live().ToArray())
            {
                if (mb.started || mb.destroyed || !mb.enabledState) continue;
                mb.started = true;
                var m = Find(mb.GetType(), "Start");
                if (m == null) continue;
                object r = Invoke(mb, m, null);
                if (r is IEnumerator e && mb is MonoBehaviour owner && !mb.destroyed && mb.gameObject.activeInHierarchy) StartCoroutine(owner, e);
            }
        }

        static void Broadcast(string message)
        {
            foreach (var mb in Live().ToArray())
                if (mb.started && !mb.destroyed && mb.enabledState) Call(mb, message);
        }

        public static void SendQuit()
        {
            foreach (var go in GameObject.all.ToArray())
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed) Call(mb, "OnApplicationQuit");
            quitting = true;
        }

        internal static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            // Prefers a parameterless method and otherwise takes the first one with a single
            // parameter, whatever its type, walking base classes up to MonoBehaviour or Behaviour.
            // A miss is cached as null, so it is looked up only once.
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && m == null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null)
                    ?? t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 1);
            return methods[(type, name)] = m;
        }

        // Sends a message by name, as Unity does; an exception is logged and the frame goes on.
        internal static void Call(Component target, string name, object arg = null)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return;
            object r = Invoke(target, m, m.GetParameters().Length == 1 ? new[] { arg } : null);
            if (r is IEnumerator e && target is MonoBehaviour mb && !mb.destroyed && mb.gameObject.activeInHierarchy)
                StartCoroutine(mb, e);
        }

        static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return null;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutine(Coroutine c)
        {
            if (c == null) return;
            c.done = true;
            coroutines.Remove(c);
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in coroutines.ToArray())
                if (c.owner == (object)owner && (routine == null || c.routine == routine)) StopCoroutine(c);
        }

        static void RunCoroutines(Func<Coroutine, bool> phase)
        {
            foreach (var c in coroutines.ToArray())
                if (!c.done && phase(c) && Ready(c)) Advance(c);
        }

        static bool Ready(Coroutine c)
        {
            switch (c.waitFor)
            {
                case WaitForSeconds _: return Time.time >= c.resumeAt;
                case WaitForEndOfFrame _: return true;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction y: return !y.keepWaiting;
                default: return Time.frameCount > c.frame;
            }
        }

        // Runs the coroutine up to its next yield.
        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; c.stack.Clear(); }
                if (c.done) return;
                if (!more)
                {
                    if (c.stack.Count > 0) c.stack.Pop();
                    if (c.stack.Count == 0) { StopCoroutine(c); return; }
                    continue;
                }
                object y = top.Current;
                c.waitFor = y;
                c.frame = Time.frameCount;
                if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
                else if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.stack.Push(nested); continue; }
                else if (y is CustomYieldInstruction cy) _ = cy.keepWaiting;
                return;
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (destroys.Any(d => ReferenceEquals(d.obj, obj))) return;
            destroys.Add((obj, Time.time + delay));
        }

        static void RunDestroys()
        {
            foreach (var d in destroys.ToArray())
                if (d.at <= Time.time)
                {
                    destroys.Remove(d);
                    d.obj.DestroyNow();
                }
        }
    }
}
