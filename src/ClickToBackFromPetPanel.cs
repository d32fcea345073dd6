/*
 * Points at the back button of an already open pet panel and finishes the step on the next
 * released click anywhere, then removes the hint and unlocks input. Without a panel or a back
 * button the step completes at once.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Hanting step 2
/// </summary>
public class ClickToBackFromPetPanel : TutorialStep
{
    private ClickData _data;
    private UiPointerController _pointer;
    private bool _hasQuestAnimation;

    private LocationUI _ui;
    private Button _backButton;

    public ClickToBackFromPetPanel(int levelId) : base(levelId, TutorialScene.Unknow)
    {
    }

    protected override void Init()
    {
        PhrasesManager.Instance.MutePets();
        saveStep = true;
        _data = new ClickData()
        {
            bubbleText = Localization.Instance.locale.tutorial.location.closePetPanel,
            bubbleSide = ObjectSide.Left,
            pointerFlipMode = ObjectFlipMode.Left,
            pointerTargetSide = ObjectSide.LowerRight
        };

        // Only a pet panel that is already open is used; the step does not wait for one to open.
        window = Object.FindObjectOfType<PetPanel>();

        if (window != null)
        {
            Preparations();
        }
        else
        {
            Complete();
        }
    }

    /// <summary>
    /// Подготовка к началу
    /// </summary>
    private void Preparations()
    {
        // Special UI is locked while the hint is set up and unlocked again in Show and in
        // Complete.
        InputUtility.LockSpecialUi();
        Main.SetCloseOnBackKeyState(true);
        HorizontalLayoutGroup content = window.transform.GetComponentInChildren<HorizontalLayoutGroup>(true);

        var allButtons = window.transform.GetComponentsInChildren<Button>(true);
        // Matches the exact object name over all buttons, inactive ones included; if several
        // match, the last one found is used.
        foreach (var button in allButtons)
        {
            if (button.name.Equals("BackButton"))
            {
                _backButton = button;
            }
        }

        Show();
    }

    /// <summary>
    /// Показать пошаговый текст и указатель
    /// </summary>
    protected override void Show()
    {
        if (_backButton == null)
        {
            Complete();
            return;
        }
        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);
        _pointer = utility.PointArrowToUiElement(_backButton.gameObject, _data.pointerTargetSide,
            _data.pointerFlipMode, _data.pointerPosMode);
        if (utility != null)
        {
            utility.WaitForAnyClick(Complete, TutorialUtility.WaitForClickType.onUp); //@tutorial - you can throw this button and close windows, so WaitForScreenClick is not correct way
        }

        InputUtility.UnlockSpecialUi();
    }

    /// <summary>
    /// ShowTutorial tutorial step complete
    /// </summary>
    public override void Complete()
    {
        // Complete unlocks special UI itself because Init and Show can call it before the unlock
        // at the end of Show runs.
        InputUtility.UnlockSpecialUi();
        Main.SetCloseOnBackKeyState(false);

        Clear();

        base.Complete();
    }

    /// <summary>
    /// Destroys the pointer object and closes the bubble; either may be absent when the step ends
    /// early.
    /// </summary>
    private void Clear()
    {
        if (_pointer != null && _pointer.gameObject != null)
        {
            Object.Destroy(_pointer.gameObject);
        }
        if (bubble != null)
        {
            bubble.Close();
        }
    }
}
