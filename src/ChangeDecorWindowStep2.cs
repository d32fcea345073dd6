/*
 * Waits for ChangeDecorWindow to finish its opening animation, then points an arrow at
 * "confirmBtn" and waits for a click on it or on "cancelBtn". Confirm completes with saveStep set
 * to true, cancel completes with it left false, and both paths destroy the pointer.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ChangeDecorWindowStep2 : TutorialStep
{
    private ClickData _data;

    private UiPointerController _pointer;

    public ChangeDecorWindowStep2(int levelId) : base(levelId, TutorialScene.LocationUI)
    {
    }

    protected override void Init()
    {
        saveStep = false;
        _data = new ClickData
        {
            showHider = false,
            pointerTargetSide = ObjectSide.UpperRight,
            pointerFlipMode = ObjectFlipMode.Left
        };

        // DelayedStart detaches itself, so only the first animation-done event shows the step.
        ChangeDecorWindow.OnAnimDone += DelayedStart;
    }

    protected override void Show() {
        base.Show();

        var buttonConfirmObject = GameObject.Find("confirmBtn");
        var buttonCloseObject = GameObject.Find("cancelBtn");

        // If either button is missing, the step ends at once without a pointer and without click
        // listeners.
        if (buttonConfirmObject == null || buttonCloseObject == null)
        {
            Complete();
            return;
        }

        if (utility == null)
        {
            Complete();
            return;
        }
            
        _pointer = utility.PointArrowToUiElement(buttonConfirmObject, _data.pointerTargetSide, _data.pointerFlipMode);
        utility.WaitForButtonClick(buttonConfirmObject.transform.GetComponentInChildren<Button>(), CompletetAndSave);
        utility.WaitForButtonClick(buttonCloseObject.transform.GetComponentInChildren<Button>(), Complete);
    }


    private void DelayedStart()
    {
        ChangeDecorWindow.OnAnimDone -= DelayedStart;
        Show();
    }

    private void Clear()
    {
        if(_pointer != null && _pointer.gameObject != null)
            Object.Destroy(_pointer.gameObject);
    }

    private void CompletetAndSave()
    {
        // The flag turns true only on the confirm path, so cancelling leaves the step unsaved.
        saveStep = true;
        Complete();
    }

    public override void Complete()
    {
        Clear();
        base.Complete();
    }
}
