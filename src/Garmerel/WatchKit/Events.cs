/*
 * Relays message strings from the watch session listener to subscribers of the static
 * OnReceive_Message event, through a lazily created singleton.
 */
using System;
using UnityEngine;

namespace Garmerel.WatchKit
{
	public class Events
	{
		
		private static Events _instance;

		private Events ()
		{
		}

		public static Events Instance
		{
			get
			{
				if(_instance == null)
				{
					_instance = new Events ();
				}
				
				return _instance;
			}
		}
		
		
		public static event Action<string> OnReceive_Message;

		public void CallOnReceiveMessage (string data)
		{
			// With no subscribers the message is dropped.
			if (null != OnReceive_Message)
			{
				OnReceive_Message (data);
			}
		}

	}
}
