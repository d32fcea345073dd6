/*
 * Holds the pet, its parent and a callback for one train ride and plays the ride animation; OnEnd
 * reparents the pet and then runs the callback.
 */
using UnityEngine;

public class TrainAnimController : MonoBehaviour
{
    [SerializeField] private Animation _animationComponent;

    private System.Action _onTrainArrived;
    private Transform _oldPetParent;
    private Transform _pet;

    public void Load(Transform pet, Transform oldPetParent, System.Action onArrived)
    {
        _pet = pet;
        _oldPetParent = oldPetParent;
        _onTrainArrived = onArrived;
    }

    public void Play()
    {
        _animationComponent.Play();
    }

    public void OnEnd()
    {
        if (_pet != null)
        {
            _pet.SetParent(_oldPetParent);
        }

        if (_onTrainArrived != null) _onTrainArrived();
    }
}
