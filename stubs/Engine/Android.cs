// Stand-in for Unity's Android interop (AndroidJavaClass, AndroidJavaObject, AndroidJNI, AndroidJNIHelper, jvalue): no Java runs;
// each call answers from EngineHost.AndroidAnswers (the bundle version and version code from the settings; the rest default) (engine not rebuilt).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
#pragma warning disable CS8981 // Unity's own name
    public struct jvalue
    {
        public bool z;
        public sbyte b;
        public char c;
        public short s;
        public int i;
        public long j;
        public float f;
        public double d;
        public IntPtr l;
    }
#pragma warning restore CS8981

    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject : IDisposable
    {
        internal readonly string m_className;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_className = className;
            EngineHost.AnswerJava(className, "<init>", args);
        }

        internal AndroidJavaObject(string className, bool noInit)
        {
            m_className = className;
        }

        public void Call(string methodName, params object[] args)
        {
            EngineHost.AnswerJava(m_className, methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return EngineHost.AnswerJava<T>(m_className, methodName, args);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            EngineHost.AnswerJava(m_className, methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return EngineHost.AnswerJava<T>(m_className, methodName, args);
        }

        public T GetStatic<T>(string fieldName)
        {
            return EngineHost.AnswerJava<T>(m_className, fieldName, new object[0]);
        }

        public IntPtr GetRawObject()
        {
            // Always IntPtr.Zero in this stub, unlike Unity, which returns the JNI reference of
            // the Java object.
            return IntPtr.Zero;
        }

        public IntPtr GetRawClass()
        {
            return IntPtr.Zero;
        }

        /// <summary>
        /// Does nothing in this stub. Unity's Dispose releases the underlying Java reference.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true)
        {
        }
    }

    public static class AndroidJNIHelper
    {
        public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature) { return IntPtr.Zero; }

        public static jvalue[] CreateJNIArgArray(object[] args)
        {
            // Only sizes the array here, and every jvalue stays zeroed. Unity converts each
            // argument into its jvalue.
            return new jvalue[args == null ? 0 : args.Length];
        }
    }

    public static class AndroidJNI
    {
        /// <summary>
        /// Calls no Java in this stub and always gives IntPtr.Zero, unlike Unity, which invokes the
        /// Java method through JNI.
        /// </summary>
        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { return IntPtr.Zero; }
    }

    public partial class EngineHost
    {
        /// <summary>
        /// Answers of Java calls by "class.method" (or "class.field"); a call not listed answers default (a fresh object for
        /// AndroidJavaObject results). Every call is also recorded in JavaCalls.
        /// </summary>
        public static readonly Dictionary<string, Func<object[], object>> AndroidAnswers = new Dictionary<string, Func<object[], object>>
        {
            { "unity.pfplugins.com.deviceinfo.DeviceInfoDelegate.GetBundleVersion", a => AndroidBundleVersion },
            { "unity.pfplugins.com.deviceinfo.DeviceInfoDelegate.GetVersionCode", a => AndroidVersionCode },
            { "unity.pfplugins.com.deviceinfo.DeviceInfoDelegate.GetSystemLanguage", a => string.Empty },
            { "unity.pfplugins.com.deviceinfo.DeviceInfoDelegate.UsedRamMemory", a => "0" },
            { "unity.pfplugins.com.notification.LocalDelegate.GetLaunchNotificationWithSubId", a => null },
            { "unity.pfplugins.com.notification.LocalDelegate.GetLaunchNotification", a => 0 },
            { "unity.pfplugins.com.webview.WebViewDelegate.OpenUrl", a => { Debug.Log("WebView.OpenUrl: " + (a.Length > 0 ? a[0] : null)); return null; } }
        };

        /// <summary>Every Java call made ("class.method"), in order.</summary>
        public static readonly List<string> JavaCalls = new List<string>();

        internal static object AnswerJava(string className, string member, object[] args)
        {
            var key = className + "." + member;
            lock (JavaCalls)
                JavaCalls.Add(key);
            Func<object[], object> answer;
            return AndroidAnswers.TryGetValue(key, out answer) ? answer(args ?? new object[0]) : null;
        }

        internal static T AnswerJava<T>(string className, string member, object[] args)
        {
            var value = AnswerJava(className, member, args);
            if (value is T t)
                return t;
            if (value == null)
            {
                if (typeof(T) == typeof(AndroidJavaObject))
                    return (T)(object)new AndroidJavaObject(className + "." + member, true);
                if (typeof(T) == typeof(AndroidJavaClass))
                    return (T)(object)new AndroidJavaClass(className + "." + member);
                return default(T);
            }
            try
            {
                return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
