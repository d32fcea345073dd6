/*
 * Logs each incoming message string and forwards it to Events subscribers.
 */
using UnityEngine;

namespace Garmerel.WatchKit
{
	public class WatchSessionListener : MonoBehaviour {


		public void OnReceive_Message (string data)
		{
			Debug.LogFormat ("OnReceive_Message data:{0}", data);
			Events.Instance.CallOnReceiveMessage (data);
		}

	}
}
