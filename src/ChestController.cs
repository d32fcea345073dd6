/*
 * Hides the chain object "l{n}" under "chains" and, for n above 1, shows "l{n-1}"; for example,
 * DeactivateLevel(3) hides l3 and shows l2.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChestController : MonoBehaviour
{
	public void DeactivateLevel (int nameOfChild) {

		transform.Find ("chains").Find ("l" + nameOfChild).gameObject.SetActive (false);

		if (nameOfChild > 1) {
			transform.Find ("chains").Find ("l" + (nameOfChild - 1)).gameObject.SetActive (true);
		}

	}

}
