/*
 * Collects Android device and app details through static members that call a Java plugin class
 * over JNI, and checks internet reachability by downloading a small text file. Init must run
 * first, because it creates the persistent DeviceInfo GameObject and the plugin class handle that
 * every plugin-backed property reads; reading those properties earlier dereferences null.
 * CheckInternet throttles itself through shared static state (the last result, the start time of
 * the last check and an in-flight flag) and runs its requests as coroutines on the MainBehavior
 * singleton. MacAddress tries three sources in turn and returns the first non-empty one.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using UnityEngine;
using Application = UnityEngine.Application;

namespace Garmerel.Native.Crossplatform
{
    public class DeviceInfo : MonoBehaviour
    {
        public enum NETWORK_TYPE
        {
            GPRS = 1,
            EDGE = 2,
            UMTS = 3,
            HSDPA = 8,
            HSUPA = 9,
            HSPA = 10
        }

        public class Android
        {
            /// <summary>
            /// Each call builds a new JNI handle to the Unity player class; GetUnityActivity reads
            /// its static currentActivity, the Android activity hosting the player.
            /// </summary>
            public static AndroidJavaClass GetUnityPlayer() =>
                new AndroidJavaClass("com.unity3d.player.UnityPlayer");

            public static AndroidJavaObject GetUnityActivity() =>
                GetUnityPlayer().GetStatic<AndroidJavaObject>("currentActivity");
        }

        /// <summary>
        /// Result of the most recent completed ping sequence, reported again without any request
        /// when CheckInternet is called inside the throttle window.
        /// </summary>
        private static bool _lastResult;
        /// <summary>
        /// Value of PFExtension.GetTimestamp when the last ping sequence started; it begins at 0,
        /// so the first check pings for any timestamp of 5 or more.
        /// </summary>
        private static int _prevTimestamp = 0;
        /// <summary>
        /// True from the start of a ping sequence until its result callback runs.
        /// </summary>
        private static bool _isWait;
        private static Func<string, bool> _pingFunc;


        private static AndroidJavaClass javaClass;
        private static WindowController _showAlertWindow;


        public static bool LastCheckInternet
        {
            get { return _lastResult; }
        }

        /// <summary>
        /// After the first run javaClass is set, so later calls return at once; DontDestroyOnLoad
        /// keeps the created object alive across scene loads.
        /// </summary>
        public static void Init()
        {
            if (javaClass != null)
                return;

            GameObject deviceInfoGo = new GameObject("DeviceInfo");
            DontDestroyOnLoad(deviceInfoGo);
            deviceInfoGo.AddComponent<DeviceInfo>();
            
            javaClass = new AndroidJavaClass("unity.pfplugins.com.deviceinfo.DeviceInfoDelegate");
        }

        public static string UsedRamMemory
        {
            get { return javaClass.CallStatic<string>("UsedRamMemory"); }
        }

        public static int SDKVersion
        {
            get { return javaClass.CallStatic<int>("APIVersion"); }
        }

        public static string BundleVersion
        {
            get { return javaClass.CallStatic<string>("GetBundleVersion", Android.GetUnityActivity()); }
        }

        public static int VersionCode
        {
            get { return javaClass.CallStatic<int>("GetVersionCode", Android.GetUnityActivity()); }
        }

        public static string SystemVersion
        {
            get { return string.Empty; }
        }

        public static string Platform
        {
            get
            {
                string platform = "and";
                platform = "and";
                return platform;
            }
        }

        public static string SystemLanguage
        {
            get
            {
                string systemLanguage = string.Empty;
                systemLanguage = javaClass.CallStatic<string>("GetSystemLanguage");
                return systemLanguage;
            }
        }

        /// <summary>
        /// Tries network interfaces, then the wlan0 sysfs file, then WifiManager; each later source
        /// is reached only when the ones before it give null or empty.
        /// </summary>
        public static string MacAddress
        {
            get
            {
                string macAddress = GetAndroidMacAddressFromNetworkInterfaces();
                if (!string.IsNullOrEmpty(macAddress))
                    return macAddress;

                macAddress = GetAndroidMacAddressFromWlan0File();
                if (string.IsNullOrEmpty(macAddress))
                    macAddress = GetAndroidMacAddressFromWifiManager();

                return macAddress;
            }
        }

        public static int NetworkType
        {
            get { return javaClass.CallStatic<int>("NetworkType", Android.GetUnityActivity()); }
        }

        public static bool IsWiFiConnected
        {
            get { return javaClass.CallStatic<bool>("isWifiConnected", Android.GetUnityActivity()); }
        }

        #region Methods

        /// <summary>
        /// Calls success or fail once with the result, and either may be null. Inside the throttle
        /// window the cached _lastResult is reported immediately; otherwise the first host is
        /// pinged, the second host is tried only if that fails, and a failure there sets the result
        /// to false.
        /// </summary>
        public static void CheckInternet(Action success = null, Action fail = null)
        {
            // Shared tail for every outcome: it clears the in-flight flag, logs the result and
            // picks the callback from _lastResult, so _lastResult must be set before it runs.
            Action DoCallback = () =>
            {
                _isWait = false;
                PrintPingResult(_lastResult);
                if (_lastResult)
                {
                    if (success != null)
                        success();
                }
                else
                {
                    if (fail != null)
                        fail();
                }
            };

            Action Success = () =>
            {
                _lastResult = true;
                DoCallback();
            };

            Action Fail = () =>
            {
                _lastResult = false;
                DoCallback();
            };

            if (!HasInternetCheckTimeoutPassed())
            {
                DoCallback();
                return;
            }

            _isWait = true;
            // The appended timestamp query gives each request a distinct URL; the inner lambda is
            // the first ping's fail path, so the second host is contacted only after the first
            // fails or times out.
            Ping(string.Format("{0}?{1}", "http://cdn7.pingcdn.example/ping.txt", ZalmeNex.PFExtension.GetTimestampInMilliseconds()), Success, () =>
            {
                Ping(string.Format("{0}?{1}", "http://cdn2.pingcdn.example/ping.txt", ZalmeNex.PFExtension.GetTimestampInMilliseconds()), Success, Fail);
            });
        }

        /// <summary>
        /// Returns false, keeping the old result, when no check is in flight and fewer than 5
        /// timestamp units have passed since the last start; otherwise it records now and returns
        /// true. Example: last start 100, call at 103 gives 3 &lt; 5 and the cached result; a call
        /// at 105 starts new pings and stores 105. While a check is in flight the window is
        /// ignored, so a second call starts its own pings.
        /// </summary>
        private static bool HasInternetCheckTimeoutPassed()
        {
            int time = ZalmeNex.PFExtension.GetTimestamp();
            if (!_isWait && time - _prevTimestamp < 5)
                return false;

            _prevTimestamp = time;
            return true;
        }

        private static void Ping(string url, Action success, Action fail)
        {
            // Uses the MainBehavior singleton because these static methods have no component
            // instance of their own to start coroutines on; callbacks fire in later frames, not
            // during this call.
            SingletonBehavior<MainBehavior>.Instance.StartCoroutine(PingEnumerator(url, success, fail));
        }

        /// <summary>
        /// Polls once per frame; if the request is not done after more than 2500 units of
        /// GetTimestampInMilliseconds, it is disposed and fail runs. A transport error also fails,
        /// and a finished response succeeds only if its body contains "OK" anywhere.
        /// </summary>
        private static System.Collections.IEnumerator PingEnumerator(string url, Action success, Action fail)
        {
            long t = ZalmeNex.PFExtension.GetTimestampInMilliseconds();

            WWW www = new WWW(url);
            while (!www.isDone)
            {
                long time = ZalmeNex.PFExtension.GetTimestampInMilliseconds() - t;
                if (time > 2500)
                {
                    www.Dispose();
                    fail();
                    yield break;
                }

                yield return null;
            }

            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log(www.error);
                fail();
                yield break;
            }

            string html = www.text;
            if (html.Contains("OK"))
                success();
            else
                fail();
        }

        private static void PrintPingResult(bool isAvbl)
        {
            Debug.Log(isAvbl
                ? "Ping has been successfully done, internet is <color=green>available</color>"
                : "Ping failed, internet is <color=red>not available</color>");
        }

        #endregion

        #region PrivateMethods

        /// <summary>
        /// Picks the first interface whose hex address string is non-empty and does not start with
        /// "0000"; any exception yields an empty string.
        /// </summary>
        private static string GetAndroidMacAddressFromNetworkInterfaces()
        {
            string macAddress = string.Empty;

            try
            {
                NetworkInterface[] m_NetworkInterfaceList = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface adapter in m_NetworkInterfaceList)
                {
                    PhysicalAddress address = adapter.GetPhysicalAddress();
                    string result = address.ToString();

                    if (string.IsNullOrEmpty(result) || result.StartsWith("0000"))
                        continue;

                    macAddress = result;
                    break;
                }
            }
            catch
            {
            }

            return macAddress;
        }

        /// <summary>
        /// Reads the first line of the wlan0 address file and removes the colons. A missing file
        /// leaves the result empty, and a null line makes Replace throw, which leaves null; the
        /// caller treats both as missing.
        /// </summary>
        private static string GetAndroidMacAddressFromWlan0File()
        {
            string macAddress = string.Empty;
            try
            {
                StreamReader reader = new StreamReader("/sys/class/net/wlan0/address");
                macAddress = reader.ReadLine();
                macAddress = macAddress.Replace(":", string.Empty);
                reader.Close();
            }
            catch
            {
            }

            return macAddress;
        }

        /// <summary>
        /// Calls getConnectionInfo().getMacAddress() on WifiManager through JNI and removes the
        /// colons. Nothing here catches exceptions, so a failing Java call or a null address
        /// propagates out of MacAddress.
        /// </summary>
        private static string GetAndroidMacAddressFromWifiManager()
        {
            string macAddress = string.Empty;

            AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaClass context = new AndroidJavaClass("android.content.Context");
            string wifiId = context.GetStatic<string>("WIFI_SERVICE");
            AndroidJavaObject wifiManager = currentActivity.Call<AndroidJavaObject>("getSystemService", wifiId);
            AndroidJavaObject wifiInfo = wifiManager.Call<AndroidJavaObject>("getConnectionInfo");
            macAddress = wifiInfo.Call<string>("getMacAddress");
            macAddress = macAddress.Replace(":", string.Empty);

            return macAddress;
        }

        #endregion
    }
}
