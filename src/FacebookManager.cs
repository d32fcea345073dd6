/*
 * Gives one shared IFacebookManager, created on first access as a MobileFacebookManager.
 */
using UnityEngine;

public class FacebookManager
{
    private static IFacebookManager _instance;

    public static IFacebookManager Instance {
        get {
            if (_instance == null)
            {
                _instance = new MobileFacebookManager();
            }
            return _instance;
        }
    }
}
