/*
 * Serializable redirect target, made of project, host and pid strings.
 */
using System;
using UnityEngine;

namespace Garmerel.Server
{
	[Serializable]
	public struct RedirectData
	{
		public string project;
		public string host;
		public string pid;
	}
}
