// Stand-in for the Unity player loop: the host API (settings, scenes, frames) used by player/ and the tests, and the
// engine-side bookkeeping behind GameObject, MonoBehaviour and SceneManager (engine not rebuilt).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The host side of the engine stand-in. Typical use:
    /// <code>
    /// EngineHost.PersistentDataPath = "...";                     // settings first
    /// EngineHost.HostMap["dw.static.example"] = "127.0.0.1:8080";
    /// EngineHost.RegisterScene("Load", scene => EngineHost.CreateSceneObject("Main", typeof(Main)));
    /// EngineHost.LoadFirstScene("Load");
    /// EngineHost.RunUntil(() => EngineHost.QuitRequested, 100000);
    /// </code>
    /// </summary>
    public static partial class EngineHost
    {
        private static readonly string BaseDirectory = AppContext.BaseDirectory;

        // ---- settings ----

        /// <summary>Application.persistentDataPath (PlayerPrefs live in "PlayerPrefs.json" there). Default: "persistent" beside the program.</summary>
        public static string PersistentDataPath { get; set; } = Path.Combine(BaseDirectory, "persistent");

        /// <summary>Application.streamingAssetsPath. Default: "StreamingAssets" beside the program.</summary>
        public static string StreamingAssetsPath { get; set; } = Path.Combine(BaseDirectory, "StreamingAssets");

        /// <summary>Application.dataPath. Default: "Data" beside the program.</summary>
        public static string DataPath { get; set; } = Path.Combine(BaseDirectory, "Data");

        /// <summary>
        /// Maps the host names the code uses to an address on this machine ("127.0.0.1:8080" or "http://127.0.0.1:8080").
        /// A request to a host that is neither mapped nor local fails as an unreachable host: nothing leaves the machine.
        /// </summary>
        public static readonly Dictionary<string, string> HostMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.Android;
        public static SystemLanguage SystemLanguage { get; set; } = SystemLanguage.English;
        public static string Identifier { get; set; } = "com.example.game";
        public static string DeviceUniqueIdentifier { get; set; } = "headless-device";
        public static string DeviceModel { get; set; } = "Headless";
        /// <summary>SystemInfo.operatingSystem; null: Unity's form for Platform.</summary>
        public static string OperatingSystem { get; set; }
        public static bool DebugBuild { get; set; } = true;
        public static int ScreenWidth { get; set; } = 1080;
        public static int ScreenHeight { get; set; } = 1920;

        /// <summary>Answers of the Android Java calls: bundle version (dotted numbers) and version code.</summary>
        public static string AndroidBundleVersion { get; set; } = "1.0";
        public static int AndroidVersionCode { get; set; } = 1;

        /// <summary>How long a frame waits (real time) for network requests in flight, so a local answer arrives in a few frames.</summary>
        public static int NetworkWaitMilliseconds { get; set; } = 5000;

        /// <summary>Write log lines to the console (Console.Out) as well.</summary>
        public static bool EchoLog { get; set; } = true;

        /// <summary>How many levels of placeholder objects fill a host-created component's null serialized fields.</summary>
        public static int PlaceholderDepth { get; set; } = 3;

        internal static string EnsureDirectory(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
            }
            return path;
        }

        // ---- log ----

        public struct LogEntry
        {
            public LogType Type;
            public string Message;
            public string StackTrace;

            public override string ToString()
            {
                return Type + ": " + Message;
            }
        }

        /// <summary>Every log line since start (or the last ClearLogs); the oldest go beyond LogCapacity.</summary>
        public static readonly List<LogEntry> Logs = new List<LogEntry>();

        public static int LogCapacity { get; set; } = 100000;

        public static event Action<LogEntry> LogWritten;

        private static readonly object LogLock = new object();

        public static void ClearLogs()
        {
            lock (LogLock)
                Logs.Clear();
        }

        internal static void WriteLog(LogType type, string message, string stackTrace)
        {
            // Only exceptions carry a stack trace here: Debug.Log, LogWarning and LogError pass
            // none, so log callbacks get an empty string where a Unity player with default
            // settings gives the calling script stack.
            var entry = new LogEntry { Type = type, Message = message, StackTrace = stackTrace ?? string.Empty };
            lock (LogLock)
            {
                if (Logs.Count >= LogCapacity && LogCapacity > 0)
                    Logs.RemoveRange(0, Math.Max(1, LogCapacity / 10));
                Logs.Add(entry);
                if (EchoLog)
                {
                    var prefix = type == LogType.Log ? string.Empty : type + ": ";
                    Console.Out.WriteLine(prefix + message + (type == LogType.Exception && stackTrace != null ? Environment.NewLine + stackTrace : string.Empty));
                }
            }
            try
            {
                LogWritten?.Invoke(entry);
                Application.RaiseLog(message, entry.StackTrace, type);
            }
            catch (Exception e)
            {
                lock (LogLock)
                {
                    if (EchoLog)
                        Console.Out.WriteLine("Exception in a log callback: " + e);
                }
            }
        }

        // ---- quit ----

        public static bool QuitRequested { get; private set; }
        public static int ExitCode { get; private set; }
        private static bool _quitSent;

        internal static void RequestQuit(int exitCode)
        {
            QuitRequested = true;
            ExitCode = exitCode;
        }

        // ---- scenes ----

        private sealed class BuildScene
        {
            public string Name;
            public Action<Scene> Build;
        }

        private sealed class SceneOp
        {
            public AsyncOperation Op;
            public BuildScene Entry;
            public int BuildIndex;
            public LoadSceneMode Mode;
            public bool Sync;
            public SceneData Unload;
            public int RequestFrame;
        }

        private static readonly List<BuildScene> _buildScenes = new List<BuildScene>();
        private static readonly Dictionary<int, SceneData> _sceneData = new Dictionary<int, SceneData>();
        internal static readonly List<SceneData> LoadedScenes = new List<SceneData>();
        private static readonly List<SceneOp> _ops = new List<SceneOp>();
        private static readonly SceneData _dontDestroyScene;
        private static SceneData _activeScene;
        private static SceneData _buildingScene;
        private static int _nextSceneHandle = 1;

        static EngineHost()
        {
            _activeScene = NewSceneData("Untitled", -1);
            _activeScene.loaded = true;
            LoadedScenes.Add(_activeScene);
            _dontDestroyScene = NewSceneData("DontDestroyOnLoad", -1);
            _dontDestroyScene.loaded = true;
            _dontDestroyScene.dontDestroyOnLoad = true;
        }

        private static SceneData NewSceneData(string name, int buildIndex)
        {
            // The path is always made from the name under Assets/Scenes, whereas a Unity scene's
            // path is where its asset really lives; FindBuildScene accepts only this form as a
            // path.
            var d = new SceneData { handle = _nextSceneHandle++, name = name, buildIndex = buildIndex, path = "Assets/Scenes/" + name + ".unity" };
            _sceneData[d.handle] = d;
            return d;
        }

        internal static SceneData GetSceneData(int handle)
        {
            SceneData d;
            return handle != 0 && _sceneData.TryGetValue(handle, out d) ? d : null;
        }

        internal static Scene ActiveScene
        {
            get { return _activeScene == null ? default(Scene) : new Scene(_activeScene.handle); }
        }

        /// <summary>
        /// Adds a scene to the build: build runs each time the scene loads and creates its objects
        /// (CreateSceneObject and new GameObject go into it). Build index = registration order.
        /// </summary>
        public static void RegisterScene(string name, Action<Scene> build)
        {
            foreach (var b in _buildScenes)
            {
                if (string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    b.Build = build;
                    return;
                }
            }
            _buildScenes.Add(new BuildScene { Name = name, Build = build });
        }

        private static BuildScene FindBuildScene(string name, int buildIndex)
        {
            if (name == null)
                return buildIndex >= 0 && buildIndex < _buildScenes.Count ? _buildScenes[buildIndex] : null;
            foreach (var b in _buildScenes)
            {
                if (string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase) || "Assets/Scenes/" + b.Name + ".unity" == name)
                    return b;
            }
            return null;
        }

        /// <summary>Loads the first scene at once (Single), as the player does at start: Awake/OnEnable now, Start on the first frame.</summary>
        public static Scene LoadFirstScene(string name)
        {
            var entry = FindBuildScene(name, -1);
            if (entry == null)
            {
                LogNotInBuild(name);
                return default(Scene);
            }
            var op = new SceneOp { Op = new AsyncOperation(), Entry = entry, BuildIndex = _buildScenes.IndexOf(entry), Mode = LoadSceneMode.Single, Sync = true };
            return Activate(op);
        }

        private static void LogNotInBuild(string name)
        {
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.\nTo add a scene to the build settings use the menu File->Build Settings...");
        }

        internal static AsyncOperation RequestLoad(string name, int buildIndex, LoadSceneMode mode, bool sync)
        {
            var entry = FindBuildScene(name, buildIndex);
            if (entry == null)
            {
                if (name == null)
                    Debug.LogError("Scene with build index: " + buildIndex + " couldn't be loaded because it has not been added to the build settings.\nTo add a scene to the build settings use the menu File->Build Settings...");
                else
                    LogNotInBuild(name);
                return null;
            }
            var op = new AsyncOperation();
            _ops.Add(new SceneOp { Op = op, Entry = entry, BuildIndex = _buildScenes.IndexOf(entry), Mode = mode, Sync = sync, RequestFrame = Time.frameCount });
            return op;
        }

        internal static AsyncOperation RequestUnload(Scene scene)
        {
            var data = scene.Data;
            if (data == null || !data.loaded || data.dontDestroyOnLoad)
                throw new ArgumentException("Scene to unload is invalid");
            if (LoadedScenes.Count <= 1)
            {
                Debug.LogWarning("Unloading the last loaded scene " + data.path + "(build index: " + data.buildIndex + "), is not supported. Please use SceneManager.LoadScene()/EditorSceneManager.OpenScene() to switch to another scene.");
                return null;
            }
            var op = new AsyncOperation();
            _ops.Add(new SceneOp { Op = op, Unload = data, RequestFrame = Time.frameCount });
            return op;
        }

        internal static bool SetActiveScene(Scene scene)
        {
            var data = scene.Data;
            if (data == null || !data.loaded || data.dontDestroyOnLoad)
                throw new ArgumentException("SceneManager.SetActiveScene failed; scene '" + scene.name + "' is not loaded and therefore cannot be set active");
            if (data != _activeScene)
            {
                var old = ActiveScene;
                _activeScene = data;
                SceneManager.RaiseActiveChanged(old, scene);
            }
            return true;
        }

        /// <summary>Runs the scene operations that are due: sync loads at the frame start, async ones after the coroutines.</summary>
        private static void ProcessSceneOps(bool syncOnly)
        {
            var i = 0;
            while (i < _ops.Count)
            {
                var op = _ops[i];
                if (syncOnly && !op.Sync)
                {
                    i++;
                    continue;
                }
                if (op.RequestFrame >= Time.frameCount)
                    break;
                if (op.Unload != null)
                {
                    _ops.RemoveAt(i);
                    if (op.Unload.loaded)
                        Unload(op.Unload, true);
                    op.Op.Complete();
                    continue;
                }
                if (!op.Sync)
                {
                    // Async progress jumps straight to 0.9 on the first frame the operation is
                    // handled, where in Unity it climbs as the scene data loads; no value in
                    // between is set here.
                    if (op.Op.m_progress < 0.9f)
                        op.Op.m_progress = 0.9f;
                    if (!op.Op.allowSceneActivation)
                        break; // a held activation holds the scenes queued after it too
                }
                _ops.RemoveAt(i);
                Activate(op);
            }
        }

        private static Scene Activate(SceneOp op)
        {
            var oldActive = ActiveScene;
            var data = NewSceneData(op.Entry.Name, op.BuildIndex);
            var scene = new Scene(data.handle);
            var previous = _buildingScene;
            // Objects made while the old scenes go (in their OnDestroy) and while this one is built belong to this one.
            _buildingScene = data;
            try
            {
                if (op.Mode == LoadSceneMode.Single)
                {
                    foreach (var d in LoadedScenes.ToArray())
                        Unload(d, false);
                }
                LoadedScenes.Add(data);
                // The scene's objects come from the registered callback, not from a scene file; an
                // exception thrown in it is logged, and the scene still counts as loaded with
                // whatever it had created by then.
                op.Entry.Build?.Invoke(scene);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                _buildingScene = previous;
            }
            data.loaded = true;
            if (op.Mode == LoadSceneMode.Single || _activeScene == null)
            {
                _activeScene = data;
                Time.s_levelLoadTime = Time.s_time;
            }
            foreach (var root in data.roots.ToArray())
                RefreshActive(root);
            if (_activeScene == data)
                SceneManager.RaiseActiveChanged(oldActive, scene);
            SceneManager.RaiseLoaded(scene, op.Mode);
            op.Op.Complete();
            return scene;
        }

        private static void Unload(SceneData data, bool promote)
        {
            LoadedScenes.Remove(data);
            foreach (var root in data.roots.ToArray())
                DestroyGameObject(root);
            data.roots.Clear();
            data.loaded = false;
            if (_activeScene == data && promote)
            {
                // Another loaded scene becomes the active one (a Single load sets its own afterwards instead).
                var old = new Scene(data.handle);
                _activeScene = LoadedScenes.Count > 0 ? LoadedScenes[0] : null;
                if (_activeScene != null)
                    SceneManager.RaiseActiveChanged(old, ActiveScene);
            }
            SceneManager.RaiseUnloaded(new Scene(data.handle));
        }

        /// <summary>Where new GameObject() goes: the scene being built, else the active scene.</summary>
        internal static SceneData SceneForNewObjects()
        {
            if (_buildingScene != null)
                return _buildingScene;
            if (_activeScene == null)
            {
                _activeScene = NewSceneData("Untitled", -1);
                _activeScene.loaded = true;
                LoadedScenes.Add(_activeScene);
            }
            return _activeScene;
        }

        // ---- object bookkeeping ----

        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> _startQueue = new List<MonoBehaviour>();
        private static readonly List<Object> _destroyQueue = new List<Object>();
        private static readonly List<KeyValuePair<Object, double>> _timedDestroys = new List<KeyValuePair<Object, double>>();
        internal static readonly List<Object> Assets = new List<Object>();

        /// <summary>
        /// Brings a GameObject's (and its children's) lifecycle in line with "active in a loaded scene": the whole hierarchy
        /// changes state first (as in Unity, a child is already active in the parent's Awake), then the messages go out.
        /// </summary>
        internal static void RefreshActive(GameObject go)
        {
            var changed = new List<GameObject>();
            CollectChanges(go, changed);
            if (changed.Count == 0)
                return;
            var activating = changed[0].m_live;
            foreach (var g in changed)
            {
                foreach (var c in g.m_components.ToArray())
                {
                    if (g.m_live != activating)
                        break;
                    if (c is MonoBehaviour mb && !mb.m_destroyed)
                    {
                        if (activating)
                            Activate(mb);
                        else
                            Deactivate(mb);
                    }
                }
            }
        }

        private static void CollectChanges(GameObject go, List<GameObject> changed)
        {
            var parent = go.m_transform.m_parent;
            var parentLive = parent == null ? go.m_scene != null && go.m_scene.loaded : parent.m_gameObject.m_live;
            var live = parentLive && go.m_activeSelf && !go.m_destroying && !go.m_destroyed;
            if (live == go.m_live)
                return;
            go.m_live = live;
            changed.Add(go);
            foreach (var child in go.m_transform.m_children)
                CollectChanges(child.m_gameObject, changed);
        }

        private static void Activate(MonoBehaviour mb)
        {
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                _behaviours.Add(mb);
                Messages.Send(mb, "Awake");
            }
            if (mb.m_enabled && !mb.m_onEnableCalled && !mb.m_destroyed && mb.m_gameObject.m_live)
            {
                mb.m_onEnableCalled = true;
                QueueStart(mb);
                Messages.Send(mb, "OnEnable");
            }
        }

        private static void Deactivate(MonoBehaviour mb)
        {
            if (mb.m_onEnableCalled)
            {
                mb.m_onEnableCalled = false;
                Messages.Send(mb, "OnDisable");
            }
            Coroutines.StopAll(mb);
        }

        private static void QueueStart(MonoBehaviour mb)
        {
            if (!mb.m_started && !mb.m_startQueued)
            {
                mb.m_startQueued = true;
                _startQueue.Add(mb);
            }
        }

        private static void FlushStarts()
        {
            while (_startQueue.Count > 0)
            {
                var list = _startQueue.ToArray();
                _startQueue.Clear();
                foreach (var mb in list)
                {
                    mb.m_startQueued = false;
                    if (mb.m_destroyed || mb.m_started || !mb.m_onEnableCalled)
                        continue;
                    mb.m_started = true;
                    Messages.Send(mb, "Start");
                }
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && c.m_gameObject.m_live)
                Activate(mb);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            var mb = b as MonoBehaviour;
            if (mb == null || mb.m_destroyed || !mb.m_awoken || !mb.m_gameObject.m_live)
                return;
            if (mb.m_enabled && !mb.m_onEnableCalled)
            {
                mb.m_onEnableCalled = true;
                QueueStart(mb);
                Messages.Send(mb, "OnEnable");
            }
            else if (!mb.m_enabled && mb.m_onEnableCalled)
            {
                mb.m_onEnableCalled = false;
                Messages.Send(mb, "OnDisable");
            }
        }

        internal static void SetSceneRecursive(GameObject go, SceneData scene)
        {
            go.m_scene = scene;
            foreach (var child in go.m_transform.m_children)
                SetSceneRecursive(child.m_gameObject, scene);
        }

        private static void MoveRoot(GameObject go, SceneData scene)
        {
            if (go.m_scene == scene)
                return;
            if (go.m_scene != null)
                go.m_scene.roots.Remove(go);
            else
                Assets.Remove(go);
            SetSceneRecursive(go, scene);
            scene.roots.Add(go);
            RefreshActive(go);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject;
            if (go == null && target is Component c)
                go = c.m_gameObject;
            if (go == null)
                return;
            if (go.m_transform.m_parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            MoveRoot(go, _dontDestroyScene);
        }

        internal static void SetParent(Transform t, Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, t.m_parent))
                return;
            if (parent != null && parent.IsChildOf(t))
            {
                Debug.LogError("Cannot set the parent of the GameObject '" + t.name + "' while its new parent would be one of its children.");
                return;
            }
            var go = t.m_gameObject;
            var worldPos = t.position;
            var worldRot = t.rotation;
            var worldScale = t.lossyScale;
            if (t.m_parent != null)
                t.m_parent.m_children.Remove(t);
            else if (go.m_scene != null)
                go.m_scene.roots.Remove(go);
            else
                Assets.Remove(go);
            t.m_parent = parent;
            if (parent != null)
            {
                parent.m_children.Add(t);
                SetSceneRecursive(go, parent.m_gameObject.m_scene);
            }
            else if (go.m_scene != null)
            {
                go.m_scene.roots.Add(go);
            }
            else
            {
                Assets.Add(go);
            }
            if (worldPositionStays)
            {
                t.position = worldPos;
                t.rotation = worldRot;
                if (parent != null)
                {
                    var ps = parent.lossyScale;
                    t.localScale = new Vector3(ps.x == 0f ? worldScale.x : worldScale.x / ps.x, ps.y == 0f ? worldScale.y : worldScale.y / ps.y, ps.z == 0f ? worldScale.z : worldScale.z / ps.z);
                }
                else
                {
                    t.localScale = worldScale;
                }
            }
            RefreshActive(go);
        }

        internal static RectTransform ReplaceWithRectTransform(GameObject go)
        {
            var old = go.m_transform;
            var rt = (RectTransform)go.CreateComponentInstance(typeof(RectTransform));
            rt.m_localPosition = old.m_localPosition;
            rt.m_localRotation = old.m_localRotation;
            rt.m_localScale = old.m_localScale;
            rt.m_parent = old.m_parent;
            rt.m_children.AddRange(old.m_children);
            foreach (var child in rt.m_children)
                child.m_parent = rt;
            if (old.m_parent != null)
            {
                var i = old.m_parent.m_children.IndexOf(old);
                old.m_parent.m_children[i] = rt;
            }
            go.m_components[go.m_components.IndexOf(old)] = rt;
            go.m_transform = rt;
            old.m_destroyed = true;
            return rt;
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float t)
        {
            if (obj.m_destroyed)
                return;
            if (t > 0f)
                _timedDestroys.Add(new KeyValuePair<Object, double>(obj, Time.s_time + t));
            else if (!_destroyQueue.Contains(obj))
                _destroyQueue.Add(obj);
        }

        private static void ProcessDestroys()
        {
            for (var i = _timedDestroys.Count - 1; i >= 0; i--)
            {
                if (_timedDestroys[i].Value <= Time.s_time)
                {
                    var obj = _timedDestroys[i].Key;
                    _timedDestroys.RemoveAt(i);
                    if (!_destroyQueue.Contains(obj))
                        _destroyQueue.Add(obj);
                }
            }
            while (_destroyQueue.Count > 0)
            {
                var obj = _destroyQueue[0];
                _destroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed)
                return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Call Destroy on the GameObject '" + t.name + "' instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    obj.m_destroyed = true;
                    Assets.Remove(obj);
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.m_destroyed || go.m_destroying)
                return;
            go.m_destroying = true;
            RefreshActive(go); // OnDisable down the hierarchy
            SendDestroy(go);
            var t = go.m_transform;
            if (t.m_parent != null)
                t.m_parent.m_children.Remove(t);
            else if (go.m_scene != null)
                go.m_scene.roots.Remove(go);
            else
                Assets.Remove(go);
            MarkDestroyed(go);
        }

        private static void SendDestroy(GameObject go)
        {
            go.m_destroying = true;
            foreach (var c in go.m_components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_destroyed)
                {
                    if (mb.m_awoken)
                        Messages.Send(mb, "OnDestroy");
                    Forget(mb);
                }
            }
            foreach (var child in go.m_transform.m_children.ToArray())
                SendDestroy(child.m_gameObject);
        }

        private static void MarkDestroyed(GameObject go)
        {
            foreach (var child in go.m_transform.m_children.ToArray())
                MarkDestroyed(child.m_gameObject);
            foreach (var c in go.m_components)
                c.m_destroyed = true;
            go.m_live = false;
            go.m_destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            var go = c.m_gameObject;
            if (c is MonoBehaviour mb)
            {
                if (mb.m_onEnableCalled)
                {
                    mb.m_onEnableCalled = false;
                    Messages.Send(mb, "OnDisable");
                }
                if (mb.m_awoken)
                    Messages.Send(mb, "OnDestroy");
                Forget(mb);
            }
            if (go != null)
                go.m_components.Remove(c);
            c.m_destroyed = true;
        }

        private static void Forget(MonoBehaviour mb)
        {
            Coroutines.StopAll(mb);
            Invokes.Cancel(mb, null);
            _behaviours.Remove(mb);
        }

        // ---- queries ----

        /// <summary>GameObjects of the loaded scenes (and DontDestroyOnLoad), depth first; only active ones unless includeInactive.</summary>
        internal static IEnumerable<GameObject> EnumerateLiveGameObjects(bool includeInactive)
        {
            var scenes = new List<SceneData>(LoadedScenes);
            scenes.Add(_dontDestroyScene);
            foreach (var scene in scenes)
            {
                if (!scene.loaded)
                    continue;
                foreach (var root in scene.roots.ToArray())
                {
                    foreach (var go in Walk(root, includeInactive))
                        yield return go;
                }
            }
        }

        private static IEnumerable<GameObject> Walk(GameObject go, bool includeInactive)
        {
            if (go.m_destroyed || (!includeInactive && !go.m_activeSelf))
                yield break;
            yield return go;
            foreach (var child in go.m_transform.m_children.ToArray())
            {
                foreach (var g in Walk(child.m_gameObject, includeInactive))
                    yield return g;
            }
        }

        internal static IEnumerable<Object> EnumerateLiveObjects(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject))
            {
                foreach (var go in EnumerateLiveGameObjects(includeInactive))
                    yield return go;
                yield break;
            }
            if (!typeof(Component).IsAssignableFrom(type) && !type.IsInterface && type != typeof(Object))
                yield break;
            foreach (var go in EnumerateLiveGameObjects(includeInactive))
            {
                foreach (var c in go.m_components.ToArray())
                {
                    if (type.IsInstanceOfType(c) && !c.m_destroyed)
                        yield return c;
                }
            }
        }

        // ---- frames ----

        private static readonly List<Task> _pending = new List<Task>();

        /// <summary>Lets the frame loop wait (briefly, in real time) for work in flight, so its answer comes on a near frame.</summary>
        public static void TrackPending(Task task)
        {
            lock (_pending)
                _pending.Add(task);
        }

        private static void WaitPending()
        {
            Task[] tasks;
            lock (_pending)
            {
                _pending.RemoveAll(t => t.IsCompleted);
                tasks = _pending.ToArray();
            }
            if (tasks.Length == 0)
                return;
            try
            {
                Task.WaitAny(tasks, NetworkWaitMilliseconds);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Sent to the host loop at the end of each frame.</summary>
        public static event Action FrameEnded;

        /// <summary>Runs one frame: Start, FixedUpdate, Update, Invoke, coroutines, scene loads, LateUpdate, destroys, end of frame. False once Quit was asked.</summary>
        public static bool Tick()
        {
            if (_quitSent)
                return false;
            WaitPending();
            Time.Advance();
            ProcessSceneOps(true);
            FlushStarts();
            // FixedUpdate runs exactly once per frame here, whatever the time step, while Unity
            // runs it zero or more times per frame to keep a fixed timestep.
            SendToAll("FixedUpdate");
            SendToAll("Update");
            FrameHooks.Run();
            Invokes.Run();
            ProcessPendingOperations();
            Coroutines.Run(false);
            Animator.UpdateAll();
            ProcessSceneOps(false);
            FlushStarts();
            SendToAll("LateUpdate");
            ProcessDestroys();
            Coroutines.Run(true);
            ProcessDestroys();
            try
            {
                FrameEnded?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            // Quitting raises the quit event, sends OnApplicationQuit (to behaviours not yet
            // started too) and saves PlayerPrefs, but unlike a Unity player shutting down, no
            // OnDisable or OnDestroy follows: the objects stay as they are until Reset.
            if (QuitRequested && !_quitSent)
            {
                _quitSent = true;
                Application.RaiseQuitting();
                SendToAll("OnApplicationQuit", true);
                PlayerPrefs.Save();
                return false;
            }
            return true;
        }

        /// <summary>Runs frames until the condition holds (checked before each frame), Quit, or maxFrames. True when the condition held.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (var i = 0; i < maxFrames; i++)
            {
                if (condition())
                    return true;
                if (!Tick())
                    return condition();
            }
            return condition();
        }

        public static void RunFrames(int frames)
        {
            for (var i = 0; i < frames; i++)
            {
                if (!Tick())
                    return;
            }
        }

        /// <summary>Runs frames until the game time has advanced by the given seconds (or Quit).</summary>
        public static void RunSeconds(float seconds)
        {
            var until = Time.s_time + seconds;
            while (Time.s_time < until)
            {
                if (!Tick())
                    return;
            }
        }

        /// <summary>OnApplicationPause(paused) to every active behaviour, as when the app goes to the background and back.</summary>
        public static void SendApplicationPause(bool paused)
        {
            // Only OnApplicationPause goes out; a Unity player moving to the background and back
            // also sends OnApplicationFocus, which nothing here does.
            SendToAll("OnApplicationPause", paused, true);
        }

        private static void SendToAll(string message, bool includeNotStarted = false)
        {
            // No script execution order settings apply: behaviours get each message in the order
            // they were first awoken, as _behaviours holds them.
            foreach (var mb in _behaviours.ToArray())
            {
                if (!mb.m_destroyed && mb.m_onEnableCalled && (mb.m_started || includeNotStarted) && Messages.Find(mb.GetType(), message, 0) != null)
                    Messages.Send(mb, message);
            }
        }

        private static void SendToAll(string message, object arg, bool includeNotStarted)
        {
            foreach (var mb in _behaviours.ToArray())
            {
                if (!mb.m_destroyed && mb.m_onEnableCalled && (mb.m_started || includeNotStarted))
                    Messages.Send(mb, message, arg);
            }
        }

        /// <summary>
        /// Destroys every scene and object (OnDisable/OnDestroy run) and starts again from an empty "Untitled" scene at frame 0,
        /// time 0, timeScale 1; PlayerPrefs are saved and read again from the file on next use (for tests; settings are kept).
        /// </summary>
        public static void Reset()
        {
            foreach (var d in LoadedScenes.ToArray())
                Unload(d, false);
            foreach (var root in _dontDestroyScene.roots.ToArray())
                DestroyGameObject(root);
            _ops.Clear();
            _destroyQueue.Clear();
            _timedDestroys.Clear();
            _startQueue.Clear();
            Assets.Clear();
            _activeScene = null;
            SceneForNewObjects();
            QuitRequested = false;
            ExitCode = 0;
            _quitSent = false;
            _pendingOps.Clear();
            Invokes.Clear();
            Coroutines.Clear();
            Time.Reset();
            PlayerPrefs.Save();
            PlayerPrefs.Unload();
        }
    }
}
