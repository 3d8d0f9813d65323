/*
 * Stands in for Unity's scene management (UnityEngine.SceneManagement, AsyncOperation), not Unity's
 * code. Scene files are not written, so a loaded scene starts empty; every scene object belongs to
 * the scene active when it was made. An asynchronous load reaches 0.9 over three frames and waits
 * there until activation is allowed.
 */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal string SceneName;
        internal SceneManagement.LoadSceneMode Mode;

        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal SceneData Data;

        public string name => Data?.Name;
    }

    public static class SceneManager
    {
        private static readonly List<SceneData> s_loaded = new();
        private static readonly List<AsyncOperation> s_loading = new();

        public static int sceneCount => s_loaded.Count;

        public static Scene GetActiveScene() => new Scene { Data = World.ActiveScene };

        /// <summary>Single replaces every loaded scene, whose objects are destroyed, and becomes the active scene; Additive adds one.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var scene = new SceneData { Name = sceneName };
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in World.Live().OfType<GameObject>().Where(g => g.InScene && g.transform.parent == null))
                {
                    Object.Destroy(go);
                }
                s_loaded.Clear();
                World.ActiveScene = scene;
            }
            s_loaded.Add(scene);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var operation = new AsyncOperation { SceneName = sceneName, Mode = mode };
            s_loading.Add(operation);
            return operation;
        }

        internal static void EngineFrame()
        {
            foreach (var operation in s_loading.ToList())
            {
                if (operation.progress < 0.9f)
                {
                    operation.progress = Mathf.Min(0.9f, operation.progress + 0.3f);
                }
                else if (operation.allowSceneActivation)
                {
                    LoadScene(operation.SceneName, operation.Mode);
                    operation.progress = 1f;
                    operation.isDone = true;
                    s_loading.Remove(operation);
                }
            }
        }

        internal static void Reset()
        {
            s_loading.Clear();
            s_loaded.Clear();
            s_loaded.Add(World.ActiveScene);
        }
    }
}
