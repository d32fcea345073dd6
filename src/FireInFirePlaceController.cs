using UnityEngine;

/// <summary>
/// The fire of the fireplace (decor 211). BeginFire lights it (quest 182): the fire object, its
/// particles and its light come on.
/// </summary>
public class FireInFirePlaceController : MonoBehaviour
{
    [SerializeField] private GameObject _fire;
    [SerializeField] private Animator _animator;

    public void BeginFire()
    {
        GameObject fire = _fire != null ? _fire : gameObject;
        fire.SetActive(true);

        foreach (ParticleSystem particles in fire.GetComponentsInChildren<ParticleSystem>())
        {
            particles.Play();
        }

        if (_animator != null && _animator.isActiveAndEnabled)
        {
            _animator.Play("fire");
        }
    }
}
