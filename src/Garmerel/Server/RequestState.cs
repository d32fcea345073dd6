/*
 * Bundles one request's query, its typed result callback and a counter.
 */
using UnityEngine;

namespace Garmerel.Server
{
	public struct RequestState<T>
	{
		public Query query;
		public System.Action<Request.ResponseStatus, T> callback;
		public int counter;
	}

}
