// Stands in for the Unity engine's player: Debug, Application and SceneManager, and the loop that loads scenes and runs
// the scripts' Awake, Start and Update frame by frame. Nothing is rendered.
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        public static void Quit() => Engine.quitting = true;
    }

    internal static class Engine
    {
        internal static readonly List<Action> scenes = new List<Action>();  // the builds' scenes by build index
        internal static readonly List<GameObject> objects = new List<GameObject>();  // the live objects, in creation order
        internal static int activeScene = -1;
        internal static int sceneToLoad = -1;
        internal static bool quitting;

        // A template outside the scene, such as a prefab: never awoken, started or updated itself.
        internal static GameObject Prefab(string name)
        {
            var prefab = new GameObject(name);
            objects.Remove(prefab);
            return prefab;
        }

        internal static void Run()
        {
            while (!quitting) Frame();
        }

        internal static void Frame()
        {
            if (sceneToLoad >= 0) Load();
            objects.RemoveAll(o => o.destroyed);
            foreach (var script in Scripts().Where(s => !s.started).ToList())
            {
                if (script == null || !script.gameObject.activeSelf) continue;
                script.started = true;
                script.Send("Start");
            }
            // Only the object's activeSelf is checked, not the script's enabled flag, so unlike
            // Unity a disabled script is still started and updated.
            foreach (var script in Scripts().Where(s => s.started).ToList())
            {
                if (script != null && script.gameObject.activeSelf) script.Send("Update");
            }
        }

        internal static void Awake(GameObject gameObject)
        {
            // Awake is sent even when the object is inactive, unlike Unity, which waits until the
            // object is activated.
            foreach (var script in gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                if (!gameObject.destroyed) script.Send("Awake");
            }
        }

        static IEnumerable<MonoBehaviour> Scripts()
        {
            return objects.SelectMany(o => o.components.OfType<MonoBehaviour>());
        }

        static void Load()
        {
            foreach (var gameObject in objects.Where(o => !o.dontDestroyOnLoad)) Object.Destroy(gameObject);
            objects.RemoveAll(o => o.destroyed);
            activeScene = sceneToLoad;
            sceneToLoad = -1;
            int loaded = objects.Count;
            scenes[activeScene]();
            foreach (var gameObject in objects.GetRange(loaded, objects.Count - loaded)) Awake(gameObject);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { buildIndex = Engine.activeScene };

        public static void LoadScene(int sceneBuildIndex) => Engine.sceneToLoad = sceneBuildIndex;
    }
}
