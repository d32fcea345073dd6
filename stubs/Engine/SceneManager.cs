// Stand-in for Unity's UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode) and AsyncOperation.
// A scene holds the objects the host builds for it (EngineHost.RegisterScene); scenes are not assets here (engine not rebuilt).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal float m_progress;
        internal bool m_isDone;

        public bool isDone
        {
            get { return m_isDone; }
        }

        public float progress
        {
            get { return m_progress; }
        }

        public bool allowSceneActivation { get; set; } = true;

        internal void Complete()
        {
            m_progress = 1f;
            m_isDone = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    /// <summary>The engine's record of one scene (kept after unload, so an old Scene still answers its name).</summary>
    internal sealed class SceneData
    {
        public int handle;
        public string name;
        public string path;
        public int buildIndex = -1;
        public bool loaded;
        public bool dontDestroyOnLoad;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene : IEquatable<Scene>
    {
        private readonly int _handle;

        internal Scene(int handle)
        {
            _handle = handle;
        }

        internal SceneData Data
        {
            get { return EngineHost.GetSceneData(_handle); }
        }

        public string name
        {
            get { var d = Data; return d == null ? null : d.name; }
            set { var d = Data; if (d != null) d.name = value; }
        }

        public bool isLoaded
        {
            get { var d = Data; return d != null && d.loaded; }
        }

        public static bool operator ==(Scene lhs, Scene rhs)
        {
            return lhs._handle == rhs._handle;
        }

        public static bool operator !=(Scene lhs, Scene rhs)
        {
            return lhs._handle != rhs._handle;
        }

        public bool Equals(Scene other)
        {
            return _handle == other._handle;
        }

        public override bool Equals(object other)
        {
            return other is Scene s && Equals(s);
        }

        public override int GetHashCode()
        {
            return _handle;
        }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene()
        {
            return EngineHost.ActiveScene;
        }

        public static bool SetActiveScene(Scene scene)
        {
            return EngineHost.SetActiveScene(scene);
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (var d in EngineHost.LoadedScenes)
            {
                if (string.Equals(d.name, name, StringComparison.OrdinalIgnoreCase) || d.path == name)
                    return new Scene(d.handle);
            }
            return default(Scene);
        }

        /// <summary>Loads on the next frame (as Unity does).</summary>
        public static void LoadScene(string sceneName)
        {
            EngineHost.RequestLoad(sceneName, -1, LoadSceneMode.Single, true);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return EngineHost.RequestLoad(sceneName, -1, LoadSceneMode.Single, false);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return EngineHost.RequestLoad(sceneName, -1, mode, false);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return EngineHost.RequestUnload(GetSceneByName(sceneName));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            return EngineHost.RequestUnload(scene);
        }

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode)
        {
            Raise(() => sceneLoaded?.Invoke(scene, mode));
        }

        internal static void RaiseUnloaded(Scene scene)
        {
            Raise(() => sceneUnloaded?.Invoke(scene));
        }

        internal static void RaiseActiveChanged(Scene previous, Scene current)
        {
            Raise(() => activeSceneChanged?.Invoke(previous, current));
        }

        private static void Raise(Action raise)
        {
            try
            {
                raise();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
