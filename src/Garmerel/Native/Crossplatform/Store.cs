/*
 * Opens the app's Android store listing through the market URI scheme.
 */
using UnityEngine;
using Application = UnityEngine.Application;

namespace Garmerel.Native.Crossplatform
{
    public static class Store
    {
        public static void OpenAppPage()
        {
            Application.OpenURL("market://details?id=com.garmerel.pets");
        }
    }
}
