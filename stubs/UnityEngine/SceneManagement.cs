// Stand-in for UnityEngine.SceneManagement (Unity is not on this machine). A load takes effect at the
// end of the frame: every object not kept by DontDestroyOnLoad is destroyed and the scene's content is
// built by what the host registered with EngineLoop.RegisterScene (nothing, when nothing was).
using System.Linq;

namespace UnityEngine.SceneManagement
{

    public struct Scene
    {
        internal static readonly Scene dontDestroy = new Scene { handle = -2, buildIndex = -1, name = "DontDestroyOnLoad" };

        internal int handle;
        public int buildIndex { get; internal set; }
        public string name { get; internal set; }
        public bool IsValid() => handle != 0;

        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return GameObject.all.Where(g => !g.destroyed && g.transform.parent == null && (g.keptOnLoad ? -2 : SceneManager.active.handle) == h).ToArray();
        }
    }

    public static class SceneManager
    {
        static int handles;
        internal static Scene active = new Scene { handle = ++handles, buildIndex = -1, name = "" };
        static int pending = -1;
        static AsyncOperation pendingOp;

        public static int sceneCount => 1;
        public static Scene GetActiveScene() => active;
        public static Scene GetSceneAt(int index) => active;

        public static void LoadScene(int sceneBuildIndex) => Queue(sceneBuildIndex);
        public static void LoadScene(string sceneName) => Queue(IndexOf(sceneName));
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { Queue(sceneBuildIndex); return pendingOp = new AsyncOperation(); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { Queue(IndexOf(sceneName)); return pendingOp = new AsyncOperation(); }

        // A name the host registered maps to its index; another name gets an index of its own, so the
        // load still goes through as an empty scene.
        static int IndexOf(string name)
        {
            if (EngineLoop.FindScene(name, out int index)) return index;
            index = 1000 + (name.GetHashCode() & 0xffff);
            EngineLoop.RegisterScene(index, name, null);
            return index;
        }

        static void Queue(int index)
        {
            pending = index;
            pendingOp = null;
        }

        internal static void FinishLoad()
        {
            if (pending < 0) return;
            int index = pending;
            var op = pendingOp;
            pending = -1;
            pendingOp = null;
            foreach (var go in GameObject.all.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.keptOnLoad) go.DestroyNow();
            active = new Scene { handle = ++handles, buildIndex = index, name = EngineLoop.SceneName(index) ?? "" };
            Debug.Log($"Loaded scene {index} '{active.name}'");
            EngineLoop.BuildScene(index);
            if (GameObject.all.All(g => g.transform.root.gameObject.keptOnLoad)) Debug.Log($"Scene '{active.name}' is empty: no scene data here");
            op?.Complete();
        }

        internal static void Reset()
        {
            pending = -1;
            pendingOp = null;
            active = new Scene { handle = ++handles, buildIndex = -1, name = "" };
        }
    }
}
