using UnityEngine;

namespace Garmerel.Native.Crossplatform
{
    /// <summary>
    /// Android only: the clip is plain text labelled "text" and replaces the current primary clip.
    /// </summary>
    public class Clipboard : MonoBehaviour
    {
        
        /// <summary>
        /// 'Push' function used to passing message into device clipboard
        /// Arguments value string.
        /// </summary>
        public static void Push (string message)
        {
            AndroidJavaObject activity = DeviceInfo.Android.GetUnityActivity();
            
            // The work is queued on the activity's UI thread, so Push returns before the clipboard
            // holds the text.
            activity.Call ("runOnUiThread", new AndroidJavaRunnable (() => {
                //get activity clipboard service
                AndroidJavaObject clipboardManager = activity.Call<AndroidJavaObject> ("getSystemService", "clipboard");
                //get text class
                AndroidJavaClass clipData = new AndroidJavaClass ("android.content.ClipData");
                //text to clipboard
                AndroidJavaObject clip = clipData.CallStatic<AndroidJavaObject>("newPlainText", "text", message);
                //call clip to clipboard
                clipboardManager.Call("setPrimaryClip", clip);
            }));
        }
    }
}
