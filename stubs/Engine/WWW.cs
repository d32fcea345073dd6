// Stand-in for Unity's WWW, WWWForm, Caching, AssetBundle, AssetBundleRequest and Resources. Requests run on a task and finish on a
// later frame; http(s) goes only to this machine (EngineHost.HostMap maps the hosts the code names); missing art is a blank
// placeholder of the asked type (engine not rebuilt).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        private readonly List<KeyValuePair<string, byte[]>> _fields = new List<KeyValuePair<string, byte[]>>();
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();

        public WWWForm()
        {
            _headers["Content-Type"] = "application/x-www-form-urlencoded";
        }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string>(_headers); }
        }

        public byte[] data
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var f in _fields)
                {
                    if (sb.Length > 0)
                        sb.Append('&');
                    sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(Encoding.UTF8.GetString(f.Value)));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }

        public void AddField(string fieldName, string value)
        {
            AddField(fieldName, value, Encoding.UTF8);
        }

        public void AddField(string fieldName, string value, Encoding e)
        {
            // The encoding argument is ignored and the value is always stored as UTF-8, unlike
            // Unity, which encodes the value with the given encoding.
            _fields.Add(new KeyValuePair<string, byte[]>(fieldName, Encoding.UTF8.GetBytes(value ?? string.Empty)));
        }
    }

    /// <summary>The result of a fetch (shared by WWW and other request stand-ins).</summary>
    internal sealed class FetchResult
    {
        public byte[] Bytes;
        public string Error;
        public int StatusCode;
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
    }

    public partial class EngineHost
    {
        // No proxy: requests go straight to the mapped local address.
        private static readonly HttpClient Http = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// The URL a request really goes to: the host replaced through HostMap; null when the host is neither mapped nor local
        /// (such a request fails like an unreachable host). A URL without scheme is http, as in Unity.
        /// </summary>
        public static Uri MapUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return null;
            if (url.IndexOf("://", StringComparison.Ordinal) < 0)
                url = "http://" + url;
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                return null;
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                return uri;
            string target;
            if (HostMap.TryGetValue(uri.Host, out target) || HostMap.TryGetValue(uri.Authority, out target))
            {
                if (target.IndexOf("://", StringComparison.Ordinal) < 0)
                    target = uri.Scheme + "://" + target;
                var mapped = new Uri(target);
                var b = new UriBuilder(uri) { Scheme = mapped.Scheme, Host = mapped.Host, Port = mapped.Port };
                var prefix = mapped.AbsolutePath.TrimEnd('/');
                if (prefix.Length > 0)
                    b.Path = prefix + uri.AbsolutePath;
                return b.Uri;
            }
            if (uri.IsLoopback)
                return uri;
            return null;
        }

        /// <summary>Reads a local file (file://, or a rooted path) or fetches http(s) through MapUrl, on a task tracked by the frame loop.</summary>
        internal static Task<FetchResult> Fetch(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var task = Task.Run(() => FetchNow(url, postData, headers));
            TrackPending(task);
            return task;
        }

        private static async Task<FetchResult> FetchNow(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var result = new FetchResult();
            try
            {
                var path = LocalPath(url);
                if (path != null)
                {
                    if (File.Exists(path))
                    {
                        result.Bytes = File.ReadAllBytes(path);
                        result.StatusCode = 200;
                    }
                    else
                    {
                        result.Error = "Couldn't open file " + path;
                        result.Bytes = new byte[0];
                    }
                    return result;
                }
                var uri = MapUrl(url);
                if (uri == null)
                {
                    result.Error = "Cannot resolve destination host";
                    result.Bytes = new byte[0];
                    return result;
                }
                using (var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri))
                {
                    string contentType = null;
                    if (headers != null)
                    {
                        foreach (var h in headers)
                        {
                            if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                                contentType = h.Value;
                            else
                                request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                    if (postData != null)
                    {
                        request.Content = new ByteArrayContent(postData);
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
                    }
                    using (var response = await Http.SendAsync(request).ConfigureAwait(false))
                    {
                        result.StatusCode = (int)response.StatusCode;
                        result.Bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        foreach (var h in response.Headers)
                            result.Headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        foreach (var h in response.Content.Headers)
                            result.Headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        result.Headers["STATUS"] = "HTTP/1.1 " + result.StatusCode + " " + response.ReasonPhrase;
                        if (!response.IsSuccessStatusCode)
                            result.Error = result.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                var inner = e;
                while (inner.InnerException != null)
                    inner = inner.InnerException;
                result.Error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host (" + inner.Message + ")";
                if (result.Bytes == null)
                    result.Bytes = new byte[0];
            }
            return result;
        }

        private static string LocalPath(string url)
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                var p = url.Substring(7);
                if (p.StartsWith("localhost/", StringComparison.OrdinalIgnoreCase))
                    p = p.Substring(9);
                return Uri.UnescapeDataString(p);
            }
            if (url.StartsWith("jar:file://", StringComparison.OrdinalIgnoreCase))
                return url.Substring(11).Replace("!/assets", string.Empty);
            if (url.IndexOf("://", StringComparison.Ordinal) < 0 && Path.IsPathRooted(url))
                return url;
            return null;
        }

        /// <summary>Bundles count as cached: LoadFromCacheOrDownload answers a placeholder bundle without any request.</summary>
        public static bool BundlesCached { get; set; }

        private static readonly Dictionary<string, Object> _resources = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Puts a real object at a Resources path (Resources.Load answers it instead of a placeholder).</summary>
        public static void RegisterResource(string path, Object asset)
        {
            _resources[path] = asset;
            if (asset is GameObject go && go.m_scene == null && !Assets.Contains(go))
                Assets.Add(go);
        }

        internal static Object LoadResource(string path, Type type)
        {
            Object found;
            if (!_resources.TryGetValue(path, out found) || found == null)
            {
                found = Cloner.NewAsset(type, path);
                if (found == null)
                    return null;
                _resources[path] = found;
            }
            return AsType(found, type, PlaceholderDepth);
        }

        /// <summary>The object as the asked type: a GameObject gets the asked component (added blank when missing).</summary>
        internal static Object AsType(Object found, Type type, int depth)
        {
            if (type.IsInstanceOfType(found))
                return found;
            var go = found as GameObject ?? (found as Component)?.m_gameObject;
            if (go != null)
            {
                if (type == typeof(GameObject))
                    return go;
                if (typeof(Component).IsAssignableFrom(type))
                {
                    var c = go.GetComponent(type);
                    var concrete = type.IsAbstract ? Cloner.ConcreteTypeFor(type) : type;
                    if (c == null && concrete != null)
                    {
                        c = go.AddComponent(concrete);
                        if (c != null && !Cloner.IsEngineSide(type))
                            Cloner.FillPlaceholders(c, depth);
                    }
                    return c;
                }
            }
            return null;
        }
    }

    /// <summary>A request: started at once, done on a later frame. A URL without scheme is http; a rooted path is a local file.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly Task<FetchResult> _task;
        private readonly int _startFrame;
        private readonly string _url;
        private FetchResult _result;
        private bool _disposed;
        private AssetBundle _bundle;
        private readonly bool _bundleRequest;

        public WWW(string url) : this(url, null, null, false)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form == null ? null : form.data, form == null ? null : form.headers, false)
        {
        }

        private WWW(string url, byte[] postData, Dictionary<string, string> headers, bool bundle)
        {
            _url = url;
            _startFrame = Time.frameCount;
            _bundleRequest = bundle;
            _task = EngineHost.Fetch(url, postData, headers);
        }

        private WWW(string url, FetchResult ready)
        {
            _url = url;
            _startFrame = Time.frameCount;
            _bundleRequest = true;
            _task = Task.FromResult(ready);
        }

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return LoadFromCacheOrDownload(url, version, 0u);
        }

        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
        {
            // The crc argument is ignored, unlike Unity, which fails the load when a nonzero crc
            // does not match the bundle's.
            if (EngineHost.BundlesCached || Caching.IsVersionCached(url, version))
                return new WWW(url, new FetchResult { Bytes = new byte[0], StatusCode = 200 }) { _cacheKey = Caching.Key(url, version) };
            return new WWW(url, null, null, true) { _cacheKey = Caching.Key(url, version) };
        }

        private string _cacheKey;

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        public bool isDone
        {
            get
            {
                if (_result != null)
                    return true;
                if (_disposed || !_task.IsCompleted || Time.frameCount <= _startFrame)
                    return false;
                _result = _task.IsFaulted || _task.IsCanceled ? new FetchResult { Error = "Request failed", Bytes = new byte[0] } : _task.Result;
                if (_bundleRequest && _result.Error == null && _cacheKey != null)
                    Caching.Add(_cacheKey);
                return true;
            }
        }

        public float progress
        {
            // Jumps straight from 0 to 1, unlike Unity, which reports the fraction downloaded so
            // far.
            get { return isDone ? 1f : 0f; }
        }

        /// <summary>Null when fine (Unity's rule); the reason otherwise.</summary>
        public string error
        {
            get
            {
                if (!isDone)
                    return null;
                return _result.Error;
            }
        }

        public byte[] bytes
        {
            get
            {
                if (!isDone)
                    throw new UnityException("WWW is not ready downloading yet");
                return _result.Bytes ?? new byte[0];
            }
        }

        public string text
        {
            get
            {
                if (!isDone)
                    throw new UnityException("WWW is not ready downloading yet");
                var b = _result.Bytes ?? new byte[0];
                if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF)
                    return Encoding.UTF8.GetString(b, 3, b.Length - 3);
                return Encoding.UTF8.GetString(b);
            }
        }

        /// <summary>A bundle of blank placeholders once the download succeeded.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (!isDone || _result.Error != null)
                    return null;
                if (_bundle == null)
                    _bundle = new AssetBundle(_url);
                return _bundle;
            }
        }

        public void Dispose()
        {
            // This only sets a flag. The fetch task keeps running, and isDone stays false from
            // then on unless the result was already taken, unlike Unity, which aborts the
            // download.
            _disposed = true;
        }
    }

    public static class Caching
    {
        private static readonly HashSet<string> _cached = new HashSet<string>();

        internal static string Key(string url, int version)
        {
            return url + "#" + version;
        }

        internal static void Add(string key)
        {
            lock (_cached)
                _cached.Add(key);
        }

        public static bool IsVersionCached(string url, int version)
        {
            if (EngineHost.BundlesCached)
                return true;
            lock (_cached)
                return _cached.Contains(Key(url, version));
        }

        public static bool ClearCache()
        {
            lock (_cached)
                _cached.Clear();
            return true;
        }
    }

    /// <summary>A bundle whose every asset is a blank placeholder of the asked type (the same object for the same name).</summary>
    public class AssetBundle : Object
    {
        private static readonly List<AssetBundle> _loaded = new List<AssetBundle>();
        private readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

        internal AssetBundle(string source)
        {
            SetNameInternal(source == null ? string.Empty : source.Substring(source.LastIndexOf('/') + 1));
            _loaded.Add(this);
        }

        public static AssetBundle LoadFromFile(string path)
        {
            return LoadFromFile(path, 0u, 0ul);
        }

        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            // Any existing file becomes a bundle without being read, and crc and offset are
            // ignored, unlike Unity, which parses the archive and checks a nonzero crc.
            return new AssetBundle(path);
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return (T)LoadAsset(name, typeof(T));
        }

        public Object LoadAsset(string name, Type type)
        {
            if (m_destroyed)
                return null;
            Object found;
            if (!_assets.TryGetValue(name, out found) || found == null)
            {
                found = Cloner.NewAsset(type, name);
                if (found == null)
                    return null;
                _assets[name] = found;
            }
            return EngineHost.AsType(found, type, EngineHost.PlaceholderDepth);
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name)
        {
            return new AssetBundleRequest(() => LoadAsset(name, typeof(T)));
        }

        public Object[] LoadAllAssets()
        {
            // Returns only the assets already made by LoadAsset, unlike Unity, which loads every
            // asset in the bundle.
            return new List<Object>(_assets.Values).ToArray();
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            _loaded.Remove(this);
            if (unloadAllLoadedObjects)
            {
                foreach (var a in _assets.Values)
                {
                    if (a != null)
                        EngineHost.DestroyNow(a);
                }
            }
            _assets.Clear();
            m_destroyed = true;
        }
    }

    /// <summary>An asynchronous load answered on the next frame (the engine's async ops never finish in the frame they start).</summary>
    public class ResourceRequest : AsyncOperation
    {
        private readonly Func<Object> _load;
        private Object _asset;
        private readonly int _startFrame;

        internal ResourceRequest(Func<Object> load)
        {
            _load = load;
            _startFrame = Time.frameCount;
            EngineHost.AddPendingOperation(this);
        }

        internal bool TryComplete()
        {
            if (Time.frameCount <= _startFrame)
                return false;
            try
            {
                _asset = _load();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            Complete();
            return true;
        }

        public Object asset
        {
            get
            {
                if (!m_isDone)
                    TryCompleteNow();
                return _asset;
            }
        }

        private void TryCompleteNow()
        {
            // Reading the asset before it is done waits for it, as in Unity.
            try
            {
                _asset = _load();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            Complete();
        }
    }

    public sealed class AssetBundleRequest : ResourceRequest
    {
        internal AssetBundleRequest(Func<Object> load) : base(load)
        {
        }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            return EngineHost.LoadResource(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)EngineHost.LoadResource(path, typeof(T));
        }

        /// <summary>The objects registered under the folder (EngineHost.RegisterResource); no placeholders are made up.</summary>
        public static Object[] LoadAll(string path)
        {
            return LoadAll(path, typeof(Object));
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            return EngineHost.LoadAllResources(path, systemTypeInstance);
        }

        /// <summary>All objects of the type, inactive ones and assets (prefabs, placeholders) included.</summary>
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return EngineHost.FindAll(type);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Completes at once and frees nothing, unlike Unity, which unloads unreferenced assets
            // in an operation that finishes on a later frame.
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public partial class EngineHost
    {
        private static readonly List<ResourceRequest> _pendingOps = new List<ResourceRequest>();

        internal static void AddPendingOperation(ResourceRequest r)
        {
            _pendingOps.Add(r);
        }

        private static void ProcessPendingOperations()
        {
            foreach (var r in _pendingOps.ToArray())
            {
                if (r.isDone || r.TryComplete())
                    _pendingOps.Remove(r);
            }
        }

        internal static Object[] LoadAllResources(string path, Type type)
        {
            var prefix = path.TrimEnd('/');
            var list = new List<Object>();
            foreach (var kv in _resources)
            {
                var folder = kv.Key.LastIndexOf('/') < 0 ? string.Empty : kv.Key.Substring(0, kv.Key.LastIndexOf('/'));
                if (!string.Equals(folder, prefix, StringComparison.OrdinalIgnoreCase) && !string.Equals(kv.Key, prefix, StringComparison.OrdinalIgnoreCase))
                    continue;
                var o = AsType(kv.Value, type, PlaceholderDepth);
                if (o != null)
                    list.Add(o);
            }
            return list.ToArray();
        }

        internal static Object[] FindAll(Type type)
        {
            var list = new List<Object>();
            foreach (var o in EnumerateLiveObjects(type, true))
                list.Add(o);
            foreach (var a in Assets.ToArray())
            {
                if (a.m_destroyed)
                    continue;
                if (a is GameObject go)
                {
                    foreach (var g in AllInHierarchy(go))
                    {
                        if (type.IsInstanceOfType(g))
                            list.Add(g);
                        foreach (var c in g.m_components)
                        {
                            if (type.IsInstanceOfType(c) && !c.m_destroyed)
                                list.Add(c);
                        }
                    }
                }
                else if (type.IsInstanceOfType(a))
                {
                    list.Add(a);
                }
            }
            return list.ToArray();
        }

        private static IEnumerable<GameObject> AllInHierarchy(GameObject go)
        {
            yield return go;
            foreach (var child in go.m_transform.m_children)
            {
                foreach (var g in AllInHierarchy(child.m_gameObject))
                    yield return g;
            }
        }
    }
}
