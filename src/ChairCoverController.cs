/*
 * Tear swaps the default object for the animated torn version and plays it.
 */
using UnityEngine;

public class ChairCoverController : MonoBehaviour
{
	[SerializeField] private Animator _animator;
	[SerializeField] private GameObject _defaultStateObject;
	
    public void Tear()
    {
        _defaultStateObject.SetActive(false);
        // The object is activated first, because an Animator on an inactive object does not play.
        _animator.gameObject.SetActive(true);
        _animator.Play("play");
    }
}
