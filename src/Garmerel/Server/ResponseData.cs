/*
 * Serializable response envelope that pairs a typed payload with error, redirect and system
 * sections.
 */
using System;
using UnityEngine;

namespace Garmerel.Server
{
	[Serializable]
	public struct ResponseData<T>
	{
		public ErrorData error;
		public RedirectData redirect;
		public T response;
		public SystemData system;
	}

}
