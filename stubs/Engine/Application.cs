// Stand-in for Unity's UnityEngine.Application, Screen, SystemInfo, Input and their enums, and the host's key press (engine not rebuilt).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
        WSAPlayerX86 = 18,
        WSAPlayerX64 = 19,
        WSAPlayerARM = 20,
        PS4 = 25,
        XboxOne = 27,
        tvOS = 31,
        Switch = 32
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic = 19, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public enum ApplicationInstallMode
    {
        Unknown,
        Store,
        DeveloperBuild,
        Adhoc,
        Enterprise,
        Editor
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Action<bool> focusChanged;
        public static event Action lowMemory;

        public static string persistentDataPath { get { return EngineHost.EnsureDirectory(EngineHost.PersistentDataPath); } }
        public static string streamingAssetsPath { get { return EngineHost.StreamingAssetsPath; } }
        public static string dataPath { get { return EngineHost.DataPath; } }
        public static string temporaryCachePath { get { return EngineHost.EnsureDirectory(EngineHost.TemporaryCachePath); } }
        public static RuntimePlatform platform { get { return EngineHost.Platform; } }
        public static SystemLanguage systemLanguage { get { return EngineHost.SystemLanguage; } }
        public static string identifier { get { return EngineHost.Identifier; } }
        [Obsolete]
        public static string bundleIdentifier { get { return EngineHost.Identifier; } }
        public static string version { get { return EngineHost.Version; } }
        public static string productName { get { return EngineHost.ProductName; } }
        public static string companyName { get { return EngineHost.CompanyName; } }
        public static string unityVersion { get { return "2019.4.40f1"; } }
        public static string cloudProjectId { get { return string.Empty; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static bool isConsolePlatform { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isFocused { get { return true; } }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        public static ApplicationInstallMode installMode { get { return ApplicationInstallMode.DeveloperBuild; } }
        public static bool genuine { get { return true; } }
        public static bool genuineCheckAvailable { get { return false; } }

        public static NetworkReachability internetReachability
        {
            get { return EngineHost.InternetReachability; }
        }

        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        /// <summary>Ends the host loop at the end of this frame (OnApplicationQuit is sent then).</summary>
        public static void Quit()
        {
            EngineHost.RequestQuit(0);
        }

        public static void Quit(int exitCode)
        {
            EngineHost.RequestQuit(exitCode);
        }

        public static bool CanStreamedLevelBeLoaded(string levelName)
        {
            return EngineHost.IsSceneInBuild(levelName);
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }

        internal static void RaiseQuitting()
        {
            quitting?.Invoke();
        }

        internal static void RaiseFocus(bool focus)
        {
            focusChanged?.Invoke(focus);
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
        Landscape = 3
    }

    public enum DeviceOrientation
    {
        Unknown,
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight,
        FaceUp,
        FaceDown
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString()
        {
            return string.Format("{0} x {1} @ {2}Hz", width, height, refreshRate);
        }
    }

    /// <summary>The screen: a portrait phone size by default (EngineHost.ScreenWidth/ScreenHeight).</summary>
    public static class Screen
    {
        public static int width { get { return EngineHost.ScreenWidth; } }
        public static int height { get { return EngineHost.ScreenHeight; } }
        public static float dpi { get { return 320f; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static bool fullScreen { get; set; } = true;
        public static FullScreenMode fullScreenMode { get; set; }
        public static Rect safeArea { get { return new Rect(0f, 0f, width, height); } }

        public static Resolution currentResolution
        {
            get { return new Resolution { width = width, height = height, refreshRate = 60 }; }
        }

        public static Resolution[] resolutions
        {
            get { return new[] { currentResolution }; }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            EngineHost.ScreenWidth = width;
            EngineHost.ScreenHeight = height;
        }
    }

    public enum DeviceType
    {
        Unknown,
        Handheld,
        Console,
        Desktop
    }

    public enum OperatingSystemFamily
    {
        Other,
        MacOSX,
        Windows,
        Linux
    }

    /// <summary>Device facts of the machine the host runs on, in Unity's shape.</summary>
    public static class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";

        /// <summary>EngineHost.OperatingSystem when set; else in Unity's form for the platform (e.g. "Android OS 10 / API-29 (...)").</summary>
        public static string operatingSystem
        {
            get
            {
                if (!string.IsNullOrEmpty(EngineHost.OperatingSystem))
                    return EngineHost.OperatingSystem;
                switch (EngineHost.Platform)
                {
                    case RuntimePlatform.Android:
                        return "Android OS 10 / API-29 (headless)";
                    case RuntimePlatform.IPhonePlayer:
                        return "iPhone OS 14.0";
                    default:
                        return Environment.OSVersion.ToString();
                }
            }
        }
        public static OperatingSystemFamily operatingSystemFamily { get { return OperatingSystem.IsWindows() ? OperatingSystemFamily.Windows : OperatingSystem.IsMacOS() ? OperatingSystemFamily.MacOSX : OperatingSystemFamily.Linux; } }
        public static string deviceModel { get { return EngineHost.DeviceModel; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string deviceUniqueIdentifier { get { return EngineHost.DeviceUniqueIdentifier; } }
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }
        public static int processorFrequency { get { return 0; } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static string graphicsDeviceVendor { get { return "Unity Technologies"; } }
        public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
        public static int graphicsDeviceID { get { return 0; } }
        public static int graphicsDeviceVendorID { get { return 0; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static int graphicsShaderLevel { get { return 50; } }
        public static int maxTextureSize { get { return 4096; } }
        public static bool supportsVibration { get { return false; } }
        public static bool supportsAccelerometer { get { return false; } }
        public static bool supportsGyroscope { get { return false; } }
        public static bool supportsLocationService { get { return false; } }
        public static bool supportsImageEffects { get { return true; } }
        public static bool supportsRenderTextures { get { return true; } }
        public static float batteryLevel { get { return -1f; } }

        public static bool SupportsTextureFormat(TextureFormat format)
        {
            return true;
        }

        public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
        {
            return true;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        RightCommand = 309,
        LeftCommand = 310,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
        Menu = 319
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>No touches, and no keys but the one EngineHost.PressKey presses for a frame: every other query answers "not pressed".</summary>
    public static class Input
    {
        internal static KeyCode s_pressedKey;
        internal static int s_pressedFrame = -1;

        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }
        public static Vector3 acceleration { get { return Vector3.zero; } }
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static bool touchSupported { get { return true; } }
        public static bool anyKey { get { return false; } }
        public static bool anyKeyDown { get { return false; } }
        public static bool mousePresent { get { return false; } }
        public static string inputString { get { return string.Empty; } }
        public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Portrait; } }

        public static Touch GetTouch(int index) { throw new UnityException("Index out of bounds."); }
        public static bool GetKey(KeyCode key) { return false; }
        public static bool GetKey(string name) { return false; }
        public static bool GetKeyDown(KeyCode key) { return key == s_pressedKey && Time.frameCount == s_pressedFrame; }
        public static bool GetKeyDown(string name) { return false; }
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static bool GetKeyUp(string name) { return false; }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static bool GetButton(string buttonName) { return false; }
        public static bool GetButtonDown(string buttonName) { return false; }
        public static bool GetButtonUp(string buttonName) { return false; }
        public static float GetAxis(string axisName) { return 0f; }
        public static float GetAxisRaw(string axisName) { return 0f; }
    }

    public static partial class EngineHost
    {
        /// <summary>Presses a key (the device's back key is KeyCode.Escape) for the next frame: Input.GetKeyDown answers true in it.</summary>
        public static void PressKey(KeyCode key)
        {
            Input.s_pressedKey = key;
            Input.s_pressedFrame = Time.frameCount + 1;
        }
    }
}
