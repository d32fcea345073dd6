/*
 * Serializable holder for a server error's type, message, meta text and stack lines.
 */
using System;
using UnityEngine;

namespace Garmerel.Server
{
	[Serializable]
	public struct ErrorData
	{
		public string type;
		public string message;
		public string meta;
		public string[] stack;
	}
}
