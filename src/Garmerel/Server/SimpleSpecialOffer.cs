/*
 * Serializable record that carries only the current identifier of a special offer.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using Garmerel.Server;

namespace Garmerel.Server
{
	[Serializable]
	public struct SimpleSpecialOffer
	{
		public int currentID;
	}
}
