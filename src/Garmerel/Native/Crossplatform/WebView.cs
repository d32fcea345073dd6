/*
 * Opens URLs through a static Android Java method: the first Instance access builds the single
 * WebView, whose constructor loads the Java class handle, and OpenUrl passes the string to that
 * class.
 */
using UnityEngine;

namespace Garmerel.Native.Crossplatform
{
    public class WebView {

        private static WebView instance;
        private static AndroidJavaClass javaClass;

        private WebView ()
        {
            Init ();
        }
        public static WebView Instance {
            get {
                if (instance == null) {
                    instance = new WebView ();
                }
                return instance;
            }
        }
        private static void Init ()
        {
            // Skips reloading once the shared class handle exists.
            if (javaClass != null) {
                return;
            }

            javaClass = new AndroidJavaClass ("unity.pfplugins.com.webview.WebViewDelegate");

        }
        public void OpenUrl (string url)
        {
            javaClass.CallStatic ("OpenUrl", url);
        }

    }
}
