/*
 * Serializable server metadata of host, pid, time and generation, all stored as strings.
 */
using System;
using UnityEngine;

namespace Garmerel.Server
{
	[Serializable]
	public struct SystemData
	{
		public string host;
		public string pid;
		public string time;
		public string generation;
	}
}
