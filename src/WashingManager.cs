/*
 * Scene singleton that starts a bath for a given pet, finding the scene's `BathController` and
 * passing the caller's callback through `BathController`'s static finish event.
 */
using System;
using UnityEngine;

public class WashingManager : MonoBehaviour
{
    private static WashingManager _instance;
    
    public static WashingManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // This is a fallback for access before `Awake` has run; `Awake` then assigns the
                // instance directly.
                _instance = FindObjectOfType<WashingManager>();
            }

            return _instance;
        }
    }

    public Material DefaultMaterial
    {
        get;
        private set;
    }

    private void Awake()
    {
        _instance = this;
    }
    
    public void TakingBath(int petId, Action<BathController> callback = null)
    {
        BathController bathController = FindObjectOfType<BathController>();
        if (bathController == null)
        {
            Debug.LogError("Bath not found!");
            return;
        }
        
        // The callback is added to a static event on every call; a null callback leaves the event
        // unchanged.
        BathController.OnBathInteractionFinish += callback;
        
        // The pet is selected first so that `InteractWithPet` acts on it.
        bathController.FindPet(petId);
        bathController.InteractWithPet();
    }
}
