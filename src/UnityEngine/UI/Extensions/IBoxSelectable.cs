using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI.Extensions
{	
	/// <summary>
	/// Simple interface to make objects selectable.
	/// </summary>
	public interface IBoxSelectable 
	{
		bool selected { get; set; }
		bool preSelected { get; set; }
		/// <summary>
		/// Same signature as Component.transform, so a MonoBehaviour already satisfies it.
		/// </summary>
		Transform transform { get; }

	}
}
