/*
 * Turns VK SDK results into static C# events: each CallOn method raises its matching event, and
 * only when at least one handler is attached. Listeners subscribe straight to the static events,
 * while callers such as WebGlListiner reach the raise methods through the lazily created single
 * instance. The instance holds no state of its own, because every event is static. Some results
 * carry an int value, such as a settings mask or a check result, and that value is passed through
 * unchanged.
 */
namespace VKSdk
{
    public class Events {
        /// <summary>
        /// Handler shape for results that carry no value.
        /// </summary>
        public delegate void VoidDelegate();
        /// <summary>
        /// Handler shape for results that pass one int, such as a settings mask.
        /// </summary>
        public delegate void IntDelegate(int val);

        private static Events _instance = null;

        /// <summary>
        /// Private, so Instance is the only way to get an object.
        /// </summary>
        private Events() { }

        /// <summary>
        /// Creates the object on first call and returns the same one after that.
        /// </summary>
        public static Events Instance() {
            if (_instance == null)
                _instance = new Events();

            return _instance;
        }

        /// <summary>
        /// Static, so handlers stay attached across every use of Instance and must be removed
        /// explicitly.
        /// </summary>
        public static event VoidDelegate OnSuccess_Init;
        public static event VoidDelegate OnError_Init;

        public static event VoidDelegate OnSuccess_Order;
        public static event VoidDelegate OnError_Order;
        public static event VoidDelegate OnCancel_Order;

        /// <summary>
        /// Receives the settings mask passed to CallOnChangedSettings.
        /// </summary>
        public static event IntDelegate OnChanged_Settings;
        public static event VoidDelegate OnCancel_Settings;

        public static event VoidDelegate OnClosed_InviteBox;

        public static event VoidDelegate OnSuccess_WallPost;
        public static event VoidDelegate OnError_WallPost;

        /// <summary>
        /// Receives the permissions mask passed to CallOnSuccessGetAppPermissions.
        /// </summary>
        public static event IntDelegate OnSuccess_GetAppPermissions;
        public static event VoidDelegate OnError_GetAppPermissions;

        /// <summary>
        /// Receives the int result passed to CallOnSuccessCheckIsMember.
        /// </summary>
        public static event IntDelegate OnSuccess_CheckIsMember;
        public static event VoidDelegate OnError_CheckIsMember;

        public void CallOnSuccessInit() {
            // The null check keeps a raise with no subscribers from throwing.
            if (OnSuccess_Init != null)
                OnSuccess_Init();
        }

        public void CallOnErrorInit() {
            if (OnError_Init != null)
                OnError_Init();
        }

        public void CallOnSuccessOrder()
        {
            if (OnSuccess_Order != null)
                OnSuccess_Order();
        }

        public void CallOnErrorOrder()
        {
            if (OnError_Order != null)
                OnError_Order();
        }

        public void CallOnCancelOrder()
        {
            if (OnCancel_Order != null)
                OnCancel_Order();
        }

        /// <summary>
        /// Forwards the int it was given to every handler.
        /// </summary>
        public void CallOnChangedSettings(int settings)
        {
            if (OnChanged_Settings != null)
                OnChanged_Settings(settings);
        }

        public void CallOnCancelSettings()
        {
            if (OnCancel_Settings != null)
                OnCancel_Settings();
        }

        public void CallOnClosedInviteBox()
        {
            if (OnClosed_InviteBox != null)
                OnClosed_InviteBox();
        }

        public void CallOnSuccessWallPost()
        {
            if (OnSuccess_WallPost != null)
                OnSuccess_WallPost();
        }

        public void CallOnErrorWallPost()
        {
            if (OnError_WallPost != null)
                OnError_WallPost();
        }

        public void CallOnSuccessGetAppPermissions(int settings)
        {
            if (OnSuccess_GetAppPermissions != null)
                OnSuccess_GetAppPermissions(settings);
        }

        public void CallOnErrorGetAppPermissions()
        {
            if (OnError_GetAppPermissions != null)
                OnError_GetAppPermissions();
        }

        /// <summary>
        /// Passes the result value through unchanged.
        /// </summary>
        public void CallOnSuccessCheckIsMember(int result)
        {
            if (OnSuccess_CheckIsMember != null)
                OnSuccess_CheckIsMember(result);
        }

        public void CallOnErrorCheckIsMember()
        {
            if (OnError_CheckIsMember != null)
                OnError_CheckIsMember();
        }
    }
}
