// Stand-in for Unity's UnityEngine.Application, Screen, SystemInfo, Input and their enums, and the host's key press (engine not rebuilt).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        IPhonePlayer = 8,
        Android = 11
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic = 19, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;

        public static string persistentDataPath { get { return EngineHost.EnsureDirectory(EngineHost.PersistentDataPath); } }
        public static string streamingAssetsPath { get { return EngineHost.StreamingAssetsPath; } }
        public static string dataPath { get { return EngineHost.DataPath; } }
        public static RuntimePlatform platform { get { return EngineHost.Platform; } }
        public static SystemLanguage systemLanguage { get { return EngineHost.SystemLanguage; } }
        public static string identifier { get { return EngineHost.Identifier; } }
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        public static void OpenURL(string url)
        {
            // Only logs the URL in this stub. Unity opens it in the device's browser or handler.
            Debug.Log("Application.OpenURL: " + url);
        }

        /// <summary>Ends the host loop at the end of this frame (OnApplicationQuit is sent then).</summary>
        public static void Quit()
        {
            EngineHost.RequestQuit(0);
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
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum DeviceOrientation
    {
        Unknown,
        Portrait,
        LandscapeLeft,
        LandscapeRight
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
        /// <summary>
        /// A fixed 320 in this stub, unlike Unity, which reports the screen's actual dots per inch.
        /// </summary>
        public static float dpi { get { return 320f; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static Resolution currentResolution
        {
            get { return new Resolution { width = width, height = height, refreshRate = 60 }; }
        }
    }

    /// <summary>Device facts of the machine the host runs on, in Unity's shape.</summary>
    public static class SystemInfo
    {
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
        public static string deviceModel { get { return EngineHost.DeviceModel; } }
        public static string deviceUniqueIdentifier { get { return EngineHost.DeviceUniqueIdentifier; } }
        /// <summary>
        /// Derived from the .NET runtime's available memory in this stub. Unity reports the
        /// device's system RAM in megabytes.
        /// </summary>
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static string graphicsDeviceVendor { get { return "Unity Technologies"; } }
        public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static int graphicsShaderLevel { get { return 50; } }

        public static bool SupportsTextureFormat(TextureFormat format)
        {
            // Always true in this stub, whatever the format. Unity answers whether the device's
            // graphics support it.
            return true;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Clear = 12,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        LeftAlt = 308,
        Menu = 319
    }

    /// <summary>No touches, and no keys but the one EngineHost.PressKey presses for a frame: every other query answers "not pressed".</summary>
    public static class Input
    {
        internal static KeyCode s_pressedKey;
        internal static int s_pressedFrame = -1;

        /// <summary>
        /// Always the origin in this stub, since no pointer exists. Unity gives the current mouse
        /// position in pixels.
        /// </summary>
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static Vector3 acceleration { get { return Vector3.zero; } }
        public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Portrait; } }

        /// <summary>
        /// Always false in this stub, even for a key sent with EngineHost.PressKey, which only
        /// GetKeyDown sees. Unity answers true while the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) { return false; }
        public static bool GetKeyDown(KeyCode key) { return key == s_pressedKey && Time.frameCount == s_pressedFrame; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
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
