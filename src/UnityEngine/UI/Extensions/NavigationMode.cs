/*
 * Two navigation choices, with Auto as the default zero value.
 */
namespace UnityEngine.UI.Extensions
{
	public enum NavigationMode
	{
		Auto,
		Manual,
	}
}
