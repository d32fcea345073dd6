/*
 * Receives VK SDK result callbacks on a scene object, logs each one and forwards it to the
 * matching raise method on Events. Failures of init and orders are logged as errors, and the other
 * failures as plain messages. Order ids, order error codes and wall post ids are only logged and
 * are dropped before the event. Settings masks, permission masks and member-check results are
 * passed on to the event handlers. Each method takes no argument or a single int.
 */
using UnityEngine;

namespace VKSdk
{
    public class WebGlListiner : MonoBehaviour
    {
        public void OnSuccess_Init()
        {
            Debug.Log("OnSuccess_Init");
            Events.Instance().CallOnSuccessInit();
        }

        public void OnError_Init()
        {
            Debug.LogError("OnError_Init");
            Events.Instance().CallOnErrorInit();
        }

        /// <summary>
        /// The order id appears only in the log; OnSuccess_Order handlers receive no value.
        /// </summary>
        public void OnSuccess_Order(int orderId)
        {
            Debug.LogFormat("OnSuccess_Order orderId:{0}", orderId);
            Events.Instance().CallOnSuccessOrder();
        }

        /// <summary>
        /// The error code is logged but not forwarded, so handlers cannot tell failures apart.
        /// </summary>
        public void OnError_Order(int errorCode)
        {
            Debug.LogErrorFormat("OnError_Order errorCode:{0}", errorCode);
            Events.Instance().CallOnErrorOrder();
        }

        public void OnCancel_Order()
        {
            Debug.Log("OnCancel_Order");
            Events.Instance().CallOnCancelOrder();
        }

        /// <summary>
        /// Unlike the order callbacks, this passes its mask on to the event handlers.
        /// </summary>
        public void OnChanged_Settings(int settings)
        {
            Debug.LogFormat("OnChanged_Settings settings mask:{0}", settings);
            Events.Instance().CallOnChangedSettings(settings);
        }

        public void OnCancel_Settings()
        {
            Debug.Log("OnCancel_Settings");
            Events.Instance().CallOnCancelSettings();
        }

        public void OnClosed_InviteBox()
        {
            Debug.Log("OnClosed_InviteBox");
            Events.Instance().CallOnClosedInviteBox();
        }

        /// <summary>
        /// The post id is logged and then dropped before the event is raised.
        /// </summary>
        public void OnSuccess_WallPost(int postId)
        {
            Debug.LogFormat("OnSuccess_WallPost postId:{0}", postId);
            Events.Instance().CallOnSuccessWallPost();
        }

        public void OnError_WallPost()
        {
            Debug.Log("OnError_WallPost");
            Events.Instance().CallOnErrorWallPost();
        }

        /// <summary>
        /// Forwards the permissions mask to the event handlers.
        /// </summary>
        public void OnSuccess_GetAppPermissions(int settings)
        {
            Debug.LogFormat("OnSuccess_GetAppPermission settings mask:{0}", settings);
            Events.Instance().CallOnSuccessGetAppPermissions(settings);
        }

        public void OnError_GetAppPermissions()
        {
            Debug.Log("OnError_GetAppPermissions");
            Events.Instance().CallOnErrorGetAppPermissions();
        }

        /// <summary>
        /// Forwards the check result unchanged to OnSuccess_CheckIsMember handlers.
        /// </summary>
        public void OnSuccess_CheckIsMember(int result)
        {
            Debug.LogFormat("OnSuccess_CheckIsMember:{0}", result);
            Events.Instance().CallOnSuccessCheckIsMember(result);
        }

        public void OnError_CheckIsMember()
        {
            Debug.Log("OnError_CheckIsMember");
            Events.Instance().CallOnErrorCheckIsMember();
        }
    }
}
