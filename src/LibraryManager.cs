/*
 * Builds the game's static data from Library.txt under the persistent data path and keeps that
 * file current. CreateLibrary seeds the file from a language-specific zip in streaming assets when
 * the file is missing or the stored library version is older than the app's version code. It then
 * parses the file as JSON into LibraryData and initializes it. UpdateLibrary fetches the library
 * from the server and writes it back to the same file, and LoadLanguage chooses between the server
 * and the bundled zip. _callback carries the completion action across the coroutine chain, and
 * LoadLibrary is what runs it.
 */
using System.Collections;
using System.IO;

using Ionic.Zip;

using Garmerel.Native.Crossplatform;
using Garmerel.Server;
using static Garmerel.Server.Request;

using UnityEngine;

public class LibraryManager : SingletonBehavior<LibraryManager>
{
    /// <summary>
    /// Set from the device version code in CreateLibrary and stored through SettingsManager after
    /// each zip extraction; a stored value below it forces a fresh copy.
    /// </summary>
    public static int LibraryVersion { get; private set; }
    
    /// <summary>
    /// Holds the last library parsed from disk; the attributes keep it serialized with the
    /// behaviour but hidden in the inspector.
    /// </summary>
    [SerializeField,HideInInspector]
    LibraryData _library;

    /// <summary>
    /// Completion action that LoadLibrary invokes after a successful load, or after a failed one
    /// once the streaming-assets retry has been used, so set it before starting LoadLibrary.
    /// </summary>
    System.Action _callback;

    /// <summary>
    /// Set before the retry from streaming assets and never cleared in this class, so parse
    /// failures trigger at most one retry for the object's life.
    /// </summary>
    bool _isReloaded = false;

    /// <summary>
    /// True once a server response has been written to disk; it lets UpdateLibrary skip the request
    /// unless forced, and ResetState clears it.
    /// </summary>
    bool _isLoaded = false;

    public void ResetState()
    {
        _isLoaded = false;
    }

    public void CreateLibrary(System.Action callback = null)
    {
        // Stored for LoadLibrary, which runs at the end of the coroutine chain.
        _callback = callback;
        LibraryVersion = DeviceInfo.VersionCode;
        StartCoroutine(CreateLibraryCoroutine());
    }

    IEnumerator CreateLibraryCoroutine()
    {
        if (!Directory.Exists(Path.GetFullPath(Application.persistentDataPath + "/Library")))
        {
            Directory.CreateDirectory(Path.GetFullPath(Application.persistentDataPath + "/Library"));
        }

        // A missing file means there is nothing to load yet, so the bundled copy is extracted
        // first.
        if (!File.Exists(Path.GetFullPath(Application.persistentDataPath + "/Library/Library.txt")))
        {
            yield return StartCoroutine(CopyFromStreamingAssets());
        }
  
        // A newer app version code replaces the saved library, including one saved from the
        // server, with the bundled one.
        if (SettingsManager.GetLibraryVersion() < LibraryVersion)
        {
            yield return StartCoroutine(CopyFromStreamingAssets());
        }

        yield return StartCoroutine(LoadLibrary());
    }

    IEnumerator CopyFromStreamingAssets()
    {
        // Example: language "EN" gives Library_en.zip.
        string zipFile = "Library_" + SettingsManager.GetLanguage().ToLower() + ".zip";
        string zipPath = Application.streamingAssetsPath + "/" + zipFile;
        
        using (WWW wwwZip = new WWW(zipPath)) 
        {
            yield return wwwZip;

            using (MemoryStream myZipStream = new MemoryStream(wwwZip.bytes))
            {
                using (ZipFile zip = ZipFile.Read(myZipStream))
                {
                    string outputDirectory = Path.GetFullPath(Application.persistentDataPath + "/Library");

                    if (!Directory.Exists(outputDirectory))
                    {
                        Directory.CreateDirectory(outputDirectory);
                    }

                    for (int i = 0; i < zip.Count; ++i)
                    {
                        ZipEntry e = zip[i];
                        // Every entry is renamed to Library.txt before extraction, so it lands
                        // where LoadLibrary reads whatever it was called; with several entries the
                        // last one overwrites the others.
                        e.FileName = "Library.txt";
                        Debug.LogFormat("Extract zip entry to={0}", outputDirectory);
                        e.Extract(outputDirectory, ExtractExistingFileAction.OverwriteSilently);
                    }
                }
            }
        }

        // Records the version that the extracted file now matches.
        SettingsManager.SetLibraryVersion(LibraryVersion);
    }

    IEnumerator LoadLibrary()
    {
        Debug.Log("LIB MANAGER: LoadLibrary");
        WWW www = new WWW("file://" + Application.persistentDataPath + "/Library/Library.txt");
        yield return www;
        
        try
        {
            string textData = www.text;
            // Any failure in reading, parsing or InitLibrary lands in the catch below.
            _library = JsonUtility.FromJson<LibraryData>(textData);
            InitLibrary();
        }
        catch(System.Exception ex)
        {
            Debug.Log(ex);
            // First failure: re-extract the bundled zip and load again; that chain ends in another
            // LoadLibrary, which runs the callback.
            if (!_isReloaded) 
            {
                StartCoroutine(ReloadFromStreamingAssets()); 
                yield break;
            }

            // Second failure: stop retrying but still notify the caller.
            if (_callback != null)
            {
                _callback();
            }

            yield break;
        }

        if (_callback != null)
        {
            _callback();
        }
    }

    IEnumerator ReloadFromStreamingAssets()
    {
        Debug.Log("LIB MANAGER: ReloadFromStreamingAssets");
        _isReloaded = true;
        yield return StartCoroutine(CopyFromStreamingAssets());
        yield return StartCoroutine(LoadLibrary());
    }

    public void UpdateLibrary(System.Action callback = null, bool force = false, System.Action callbackError = null)
    {
        // Already loaded from the server and not forced: report completion at once without a
        // request.
        if (_isLoaded && !force)
        {
            if (callback != null) callback();
            return;
        }

        RequestLib.Default((status, response) =>
        {
            // On a request error only callbackError runs; callback is not invoked.
            if (status == ResponseStatus.Error)
            {
                Debug.LogWarning("RequestLib.Default status error");
                if (callbackError != null) callbackError();
                return;
            }

            if (response != null)
            {
                // Existing data is cleared before the response initializes itself, so a failing
                // Init falls back to the file on disk.
                LibraryData.Clear();
                
                try
                {
                    response.Init();
                }
                catch (System.Exception ex)
                {
                    Debug.LogError(ex);
                    // The file is not overwritten on this path, so LoadLibrary restores the last
                    // saved library and then invokes callback.
                    _callback = callback;
                    StartCoroutine(LoadLibrary());
                    return;
                }

                if (!Directory.Exists(Path.GetFullPath(Application.persistentDataPath + "/Library")))
                {
                    Directory.CreateDirectory(Path.GetFullPath(Application.persistentDataPath + "/Library"));
                }
                
                // Persists the server response so the next LoadLibrary reads it instead of the
                // bundled copy.
                File.WriteAllText(Path.GetFullPath(Application.persistentDataPath + "/Library/Library.txt"), JsonUtility.ToJson(response));
                _isLoaded = true;
            }

            // Also runs when the response is null, with nothing cleared or saved.
            if (callback != null) callback();
        });
    }

    void InitLibrary()
    {
        // Existing library data is cleared before _library initializes itself.
        LibraryData.Clear();
        Debug.Log("LIB MANAGER: InitLibrary");
        _library.Init();
    }

    public void LoadLanguage(System.Action callback = null)
    {
        // Online: force a server refresh and fall back to the bundled zip on a request error.
        // Offline: go straight to the bundled zip.
        DeviceInfo.CheckInternet(() =>
        {
            UpdateLibrary(callback, true, () =>
            {
                StartCoroutine(LoadLanguageCoroutine(callback));
            });
        }, () =>
        {
            StartCoroutine(LoadLanguageCoroutine(callback));
        });
    }

    IEnumerator LoadLanguageCoroutine(System.Action callback = null)
    {
        yield return StartCoroutine(CopyFromStreamingAssets());
        // Cleared so LoadLibrary does not also fire a previously stored callback; callback is
        // called below instead.
        _callback = null;
        yield return StartCoroutine(LoadLibrary());
        
        if (callback != null)
        {
            callback();
        }
    }
}
