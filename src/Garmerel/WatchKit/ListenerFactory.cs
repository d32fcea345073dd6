/*
 * Creates a named GameObject with a WatchSessionListener that survives scene loads; each call adds
 * another one.
 */
using UnityEngine;

namespace Garmerel.WatchKit
{
	public static class ListenerFactory
	{
		public static GameObject Create()
		{
			var _go = new GameObject("WatchSessionListener");
			_go.AddComponent<WatchSessionListener>();
			Object.DontDestroyOnLoad(_go);
			return _go;
		}
	}
}
