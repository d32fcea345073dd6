/*
 * Bath toy that draws a pet into the bath: on interaction it takes the pet from any other toy,
 * brings it to the bath's start point (a rabbit vanishes and reappears there, others walk), then
 * spawns bubble effects and runs the bath action. FindPet must run first; it hooks animator state
 * callbacks that hide the bubbles and decor at "swims_shake_off" and restore the pet's material at
 * "swims_end". Static events report start, interruption and finish to listeners.
 */
using System;
using DG.Tweening;
using Garmerel.Log;
using Garmerel.Server;
using UnityEngine;

public class BathController : ToyController
{
    public static event Action<BathController> OnBathInteractionBegin;
    public static event Action<ToyController, BathController> OnBathInteractionInterrupt;
    public static event Action<BathController> OnBathInteractionFinish;

    public override void Activate()
    {
        base.Activate();
        gameObject.SetActive(true);
    }

    public override void TapHandler()
    {
        
    }

    public void FindPet(int petId)
    {
        // Ids 2, 3 and 4 select the cat, dog and rabbit controllers; any other id leaves the
        // current pet controller unchanged, and the callbacks are then registered only if one is
        // set.
        switch (petId)
        {
            case 2:
                _petController = FindObjectOfType<CatController>();
                break;
            case 3:
                _petController = FindObjectOfType<DogController>();
                break;
            case 4:
                _petController = FindObjectOfType<RabbitController>();
                break;
        }

        if (_petController != null)
        {
            var evt = _petController.transform.GetComponentInChildren<AnimatorStateEvent>();
            evt.statesEnterActions.Add("swims_shake_off", AfterSwims);
            evt.statesEnterActions.Add("swims_end", CleanPet);
        }
    }

    private void AfterSwims()
    {
        var bubbles = transform.Find("decor").Find("BathBubble");
        bubbles.gameObject.SetActive(false);

        LocationScene.Instance.HideDecor(DecorId, null, true, false, 1.6f, true);
    }

    private void CleanPet()
    {
        // Falls back to the default material when the pet has no skin material.
        PetController.SetMaterial(PetController.SkinMaterial ? PetController.SkinMaterial : PetController.defaultMaterial);
        PetController.CleanQuestMaterial();
    }

    public override void InteractWithPet()
    {
        Debug.LogFormat("InteractWithPet: IsPlayReady {0}, {1} -> {2}", UserData.Instance.feedTimings.IsPlayReady, UserData.Instance.feedTimings.CurrentDecorId, DecorId);
        if (ToyController.IgnoreTap) return;
        if (PetController == null) return;

        // Tapping the bath while the pet already uses it does nothing; a pet busy with another toy
        // has that toy's animation ended first.
        if (PetController.currentToy != null)
        {
            if (PetController.currentToy.DecorId == DecorId)
            {
                return;
            }
            else
            {
                PetController.currentToy.EndAnimation();
            }
        }

        PetController.StopInteraction();
        // Raised before currentToy is reassigned, so listeners receive the previous toy, or null
        // if the pet had none.
        OnBathInteractionInterrupt?.Invoke(PetController.currentToy, this);
        
        PetController.currentToy = this;
        MessagePanelManager.Instance.TryShow(DecorId);

        ActionDoing = true;
        Action onPetArrived = () =>
        {
            Debug.Log("Move done");
            PetController.RotateTo(startTransform.localRotation.eulerAngles);
            OnBathInteractionBegin?.Invoke(this);
            
            // The bubble effect is placed under the decor's BathBubble child with its local
            // transform reset, and AfterSwims later hides that same child.
            var bubbles = Resources.Load<GameObject>("Location/vfx_BathBubble");
            var bubblePos = transform.Find("decor").Find("BathBubble");
            var itemBubbleVFX = Instantiate(bubbles, bubblePos.transform);
            itemBubbleVFX.transform.localPosition = Vector3.zero;
            itemBubbleVFX.transform.localScale = Vector3.one;
            itemBubbleVFX.transform.localRotation = Quaternion.Euler(Vector3.zero);
            
            ShowPetBubbles();
            PetController.DoActionWithObject(DecorId, OnToyActionDone);
        };

        if (PetController.PetId == PetLibrary.RABBIT)
        {
            // Rabbit path: shrinks to zero in 0.15 s, is moved to the start point at ground
            // height, has leftover tweens killed, then grows back over 0.2 s before the arrival
            // actions run.
            PetController.transform.DOScale(0, 0.15f).OnComplete(() =>
            {
                PetController.Deactivate();
                PetController.transform.position = new Vector3(startTransform.position.x, 0, startTransform.position.z);
                PetController.transform.DOKill();
                PetController.transform.DOScale(1.0f, 0.2f).OnComplete(() =>
                {
                    onPetArrived();
                });
            });
        }
        else
        {
            PetController.GoTo(startTransform.position, onPetArrived);
        }

        // Runs right away, before the pet arrives, not from the arrival callback.
        IgnoreTap = false;
    }

    protected override void OnToyActionDone()
    {
        // Clears the pet's toy slot so the next interaction does not treat the bath as still in
        // use.
        PetController.currentToy = null;
        OnBathInteractionFinish?.Invoke(this);
    }

    private void ShowPetBubbles()
    {
        PetController.ShowBathBubbles();
    }
    
    public override bool CanShowPetReminder()
    {
        return false;
    }
}
