/*
 * Wraps a static Android plugin class through Unity's Java bridge to schedule, cancel and query
 * local notifications. Init must run first: it loads the plugin class into a shared static field,
 * and every other method calls into that field. CreateAll builds one plugin data object per
 * notification from parallel arrays, filling Java HashMaps through CreateAndroidHashMap. It then
 * hands all of them to the plugin in a single call. The cancel methods and the launch queries are
 * thin pass-throughs to static plugin methods.
 */
using ZalmeNex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class LocalNotification
{
    /// <summary>
    /// Null until Init runs, and every other method dereferences it.
    /// </summary>
    static AndroidJavaClass notificationSDK;

    public LocalNotification()
    { }

    /// <summary>
    /// Repeated calls keep the existing class handle.
    /// </summary>
    public static void Init()
    {
        if (notificationSDK == null)
            notificationSDK = new AndroidJavaClass("unity.pfplugins.com.notification.LocalDelegate");
    }

    /// <summary>
    /// interval is passed by ref because MissNightTime may adjust it. The caller sees the adjusted
    /// value, which is also the value sent to the plugin.
    /// </summary>
    public static void Create(int id, string notifyBar, string title, string description, ref int interval, string image, string category = "")
    {
        PFExtension.MissNightTime(ref interval);
        notificationSDK.CallStatic("LocalNotify",
                                   id,
                                   notifyBar,
                                   title,
                                   description,
                                   interval,
                                   false,
                                   "small_notif_layout",
                                   "big_notif_layout",
                                   image);
    }

    /// <summary>
    /// Every array is read at index i for each i below id.Length, so title, description and images
    /// must be at least that long.
    /// </summary>
    public static void CreateAll(int[] id, int[] subId, string[] notifyBar, string[] title, string[] description, int[] interval, string[] images, string[] categories)
    {
        string[][] title_list = new string[id.Length][];
        string[][] description_list = new string[id.Length][];

        string[] imgList = new string[id.Length];
        string[] applicationTitleList = new string[id.Length];
		string[][] images_data = new string[id.Length][];
		string[][] category_list = new string[id.Length][];

        AndroidJavaObject[] customData = new AndroidJavaObject[id.Length];

        for (int i = 0; i < id.Length; i++)
        {
            Dictionary<string, string> textData = new Dictionary<string, string>();
            Dictionary<string, string> imgData = new Dictionary<string, string>();

            // Each notification gets its own plugin data object, initialised from a text map and
            // an image map together with the big and small layout names.
            AndroidJavaObject data = new AndroidJavaObject("unity.pfplugins.com.notification.PFCustomNotificationData");

            textData.Add("title", title[i]);
            textData.Add("text", description[i]);
            textData.Add("app_title", "Garden Pets");

            AndroidJavaObject textHashMap = new AndroidJavaObject("java.util.HashMap");
            CreateAndroidHashMap(textData, textHashMap);

            imgData.Add("imagenotiright", images[i]);

            AndroidJavaObject imgHashMap = new AndroidJavaObject("java.util.HashMap");
            CreateAndroidHashMap(imgData, imgHashMap);

            data.Call("init", textHashMap, imgHashMap, "big_notif_layout", "small_notif_layout");

            customData[i] = data;
        }

        // All notifications go to the plugin in one call, with ids, subIds, bar texts, data
        // objects and intervals matched by index.
        notificationSDK.CallStatic("LocalCustomNotifyAll",
                                   id,
                                   subId,
                                   notifyBar,
                                   customData,
                                   interval,
                                   false);
    }

    /// <summary>
    /// Looks up HashMap.put once by its JNI signature and then calls it through raw JNI for each
    /// pair. Each key and value becomes a Java string. Disposing the wrappers after put releases
    /// only the C# side's references, since the map keeps its own.
    /// </summary>
    static void CreateAndroidHashMap(Dictionary<string, string> values, AndroidJavaObject target)
    {
        IntPtr putMethodId = AndroidJNIHelper.GetMethodID(target.GetRawClass(), "put",
                "(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");

        // Reused for every pair; CreateJNIArgArray reads its current contents on each call.
        object[] key_value = new object[2];

        foreach (KeyValuePair<string, string> item in values)
        {
            using (var key = new AndroidJavaObject("java.lang.String", item.Key))
            {
                using (var value = new AndroidJavaObject("java.lang.String", item.Value))
                {
                    key_value[0] = key;
                    key_value[1] = value;
                    AndroidJNI.CallObjectMethod(target.GetRawObject(), putMethodId, AndroidJNIHelper.CreateJNIArgArray(key_value));
                }
            }
        }
    }

    /// <summary>
    /// Waits interval seconds, then prints the title and description to the Unity console in
    /// colour. Being an IEnumerator, it does nothing unless started as a coroutine.
    /// </summary>
    static IEnumerator EditorConsoleNotif(string title, string description, int interval)
    {
        yield return new WaitForSeconds(interval);
        Debug.Log("<color=#8f00b3>" + "[-----------------NOTIFICATION!!!!-------------]" + "</color>" +
            "\n<color=#8f00b3>" + title + "</color>" +
            "\n<color=#8f00b3>" + description + "</color>" +
            "\n<color=#8f00b3>" + "[-------------------------------------------]" + "</color>");
    }

    public static void Cancel(int notificationId)
    {
        notificationSDK.CallStatic("Cancel", notificationId);
    }

    public static void CancelAll()
    {
        Debug.Log("Cancel all notifications");

        notificationSDK.CallStatic("CancelAll");
    }

    public static void CancelSent(int notificationId)
    {
        notificationSDK.CallStatic("CancelSent", notificationId);
    }

    public static void CancelSentAll(int[] ids, int[] counts)
    {
        notificationSDK.CallStatic("CancelSentAll", ids, counts);
    }

    /// <summary>
    /// Cancels 50 consecutive sent ids starting at notificationId times 1000; for example, 3
    /// cancels 3000 through 3049.
    /// </summary>
    public static void CancelSentMany(int notificationId)
    {
        int startId = notificationId * 1000;
        for (int i = startId; i < startId + 50; i++)
        {
            notificationSDK.CallStatic("CancelSent", i);
        }
    }

    /// <summary>
    /// Reads the launch notification from the plugin as an array, logs its size, and records index
    /// 0 as the id and index 1 as the subId with the state "apply". A null result records nothing.
    /// </summary>
    public static void GetApplyNotification()
    {
        int[] ids = null;

        ids = notificationSDK.CallStatic<int[]>("GetLaunchNotificationWithSubId");
        Debug.Log("#### notifIds set and it count: " + ((ids != null) ? ids.Length.ToString() : "null"));

        if (ids != null)
            LogManager.Instance.Table.AddNotification(ids[0], ids[1], "apply");
    }

    public static void CleanIconBudge()
    { }

    public static int GetLaunchNotification()
    {
        return notificationSDK.CallStatic<int>("GetLaunchNotification");
    }
}
