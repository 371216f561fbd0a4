// Stand-in of the Unity engine for this build (not Unity's code): scenes. Scenes are engine assets that this build does not hold:
// loading one unloads the others (unless additive) and makes an empty scene of that name, which the host then fills.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;
        public string name { get; internal set; }
        public bool isLoaded => SceneManager.loaded.Contains(this);
        public bool IsValid() => handle != 0;

        public GameObject[] GetRootGameObjects()
        {
            var self = this;
            return Engine.objects.Where(o => !o.destroyed && o.transform.parent == null && o.sceneRef.handle == self.handle).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        static int nextHandle = 3;
        internal static readonly Scene dontDestroy = new() { handle = 2, name = "DontDestroyOnLoad" };
        internal static Scene active = new() { handle = 1, name = "" };
        internal static readonly List<Scene> loaded = new() { active, dontDestroy };

        public static event Action<Scene> sceneUnloaded;

        public static Scene GetActiveScene() => active;
        public static Scene GetSceneByName(string name) => loaded.FirstOrDefault(s => s.name == name);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            active = scene;
            return true;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // This stub accepts any scene name and unloads, creates and activates during this
            // call; Unity loads over later frames and returns null for a name that is not in the
            // build.
            if (mode == LoadSceneMode.Single)
            {
                foreach (var s in loaded.Where(s => s != dontDestroy).ToArray()) Unload(s);
            }
            var scene = new Scene { handle = nextHandle++, name = sceneName };
            loaded.Add(scene);
            if (mode == LoadSceneMode.Single) active = scene;
            Debug.Log($"Scene '{sceneName}' loaded empty: scenes are engine assets, not in this build");
            return new AsyncOperation();
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var scene = GetSceneByName(sceneName);
            // Unity refuses to unload the only loaded scene; this stub unloads whichever loaded
            // scene has the name.
            if (!scene.IsValid()) return null;
            Unload(scene);
            return new AsyncOperation();
        }

        static void Unload(Scene scene)
        {
            foreach (var root in scene.GetRootGameObjects()) root.DestroyTree();
            loaded.Remove(scene);
            if (active == scene) active = loaded.FirstOrDefault(s => s != dontDestroy);
            sceneUnloaded?.Invoke(scene);
        }
    }
}
