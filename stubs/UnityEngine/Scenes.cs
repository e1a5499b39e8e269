// Stand-in of the Unity engine (UnityEngine.SceneManagement): scene loading applied at the end of the frame;
// a Single load destroys every root object not kept by DontDestroyOnLoad, then raises sceneLoaded.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal string m_name;
        internal int m_handle;
        public string name { get { return m_name; } }
        public bool IsValid() { return m_name != null; }
        public static bool operator ==(Scene a, Scene b) { return a.m_handle == b.m_handle; }
        public static bool operator !=(Scene a, Scene b) { return a.m_handle != b.m_handle; }
        public override bool Equals(object o) { return o is Scene s && s == this; }
        public override int GetHashCode() { return m_handle; }
    }

    public static class SceneManager
    {
        static Scene s_active;
        static int s_handles;
        static readonly List<KeyValuePair<string, KeyValuePair<LoadSceneMode, AsyncOperation>>> s_pending = new List<KeyValuePair<string, KeyValuePair<LoadSceneMode, AsyncOperation>>>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static void Reset()
        {
            s_active = default(Scene); s_handles = 0; s_pending.Clear();
            sceneLoaded = null;
        }

        public static Scene GetActiveScene() { return s_active; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(sceneName, mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Queue(sceneName, mode); }

        /// <summary>
        /// Any name is queued and later loaded as an empty scene with a fresh handle. Unity instead
        /// logs an error and loads nothing for a scene that is not in the build settings.
        /// </summary>
        static AsyncOperation Queue(string name, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            s_pending.Add(new KeyValuePair<string, KeyValuePair<LoadSceneMode, AsyncOperation>>(name, new KeyValuePair<LoadSceneMode, AsyncOperation>(mode, op)));
            return op;
        }

        internal static void ApplyPending()
        {
            while (s_pending.Count > 0)
            {
                var p = s_pending[0];
                s_pending.RemoveAt(0);
                LoadNow(p.Key, p.Value.Key);
                p.Value.Value.Finish();
            }
        }

        internal static void LoadNow(string name, LoadSceneMode mode)
        {
            Scene scene = new Scene { m_name = name, m_handle = ++s_handles };
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in Engine.s_roots.ToArray())
                    if (!go.m_keep) Engine.DestroyNow(go);
                s_active = scene;
            }
            sceneLoaded?.Invoke(scene, mode);
        }
    }
}
