/*
 * Points the player at the button that sets a new skin on the pet in the second card of the open
 * pet panel. Unlike ClickOnNewSkin, it adds no CanvasGroups: it turns off raycasts only for
 * buttons and cards that already have one, keeps the target's group on, and stops scrolling.
 * Complete runs on the target's click, restores every group it switched off and re-enables
 * scrolling. The step is saved.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Showing step 2
/// </summary>
public class ClickToSetSkin : TutorialStep
{
    private ClickData _data;
    private UiPointerController _pointer;
    private bool _hasQuestAnimation;

    private LocationUI _ui;
    private Button _skinButton;

    private List<CanvasGroup> _canvasGroups = new List<CanvasGroup>(); // временное хранилище ссылок на актиные кнопки окна PetWindow

    public ClickToSetSkin(int levelId) : base(levelId, TutorialScene.Unknow)
    {
    }

    protected override void Init()
    {
        PhrasesManager.Instance.MutePets();
        saveStep = true;
        _data = new ClickData()
        {
            bubbleText = Localization.Instance.locale.tutorial.location.clickOnNewSkin,
            bubbleSide = ObjectSide.UpperLeft,
            pointerFlipMode = ObjectFlipMode.Left,
            pointerTargetSide = ObjectSide.UpperRight
        };
        
        // Without an open pet panel the step completes at once.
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
    /// Подготовка к началу - деактивация кнопок под окном
    /// </summary>
    private void Preparations()
    {
        InputUtility.LockSpecialUi();
        Main.SetCloseOnBackKeyState(true);
        HorizontalLayoutGroup content = window.transform.GetComponentInChildren<HorizontalLayoutGroup>(true);

        var allButtons = window.transform.GetComponentsInChildren<Button>(true);
        foreach (var button in allButtons)
        {
            // Only groups that already exist are switched off and recorded; a button without one
            // stays clickable.
            var canvas = button.GetComponent<CanvasGroup>();
            if (canvas != null)
            {
                _canvasGroups.Add(canvas);
                canvas.blocksRaycasts = false;
            }
        }

        for (int i = 0; i < content.transform.childCount; i++)
        {
            Transform obj = content.transform.GetChild(i);
            if (i == 1)//this is Bun
            {
                // Follows a fixed path: card 1, then its first child, then that child's second
                // child. GetChild throws if either level has too few children, and GetComponent
                // gives null if that object has no Button, which Show then treats as no target.
                _skinButton = obj.GetChild(0).GetChild(1).GetComponent<Button>(); // 2-s button of SwitchButton in PetVindow - Dropdown =>to set new skin
                var canvasGroup = _skinButton.gameObject.GetComponent<CanvasGroup>();
                if (canvasGroup != null)
                {
                    // This runs after the button loop, which may already have switched this same
                    // group off and listed it; turning it back on keeps the target clickable.
                    canvasGroup.blocksRaycasts = true;
                }
            }
            else
            {
                // Other cards are blocked only through a group already on the card itself.
                var canvasGroup = obj.GetComponent<CanvasGroup>();
                if (canvasGroup != null)
                {
                    _canvasGroups.Add(canvasGroup);
                    canvasGroup.blocksRaycasts = false;
                }
            }
        }
        // Scrolling stays off until Complete so the target stays under the pointer.
        window.transform.GetComponentInChildren<ScrollRect>(true).enabled = false;
        Show();
    }

    /// <summary>
    /// Показать пошаговый текст и указатель
    /// </summary>
    protected override void Show()
    {
        // No target means no hint, so special UI is unlocked and the step finishes.
        if (_skinButton == null)
        {
            InputUtility.UnlockSpecialUi();
            Complete();
            return;
        }
        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);
        _pointer = utility.PointArrowToUiElement(_skinButton.gameObject, _data.pointerTargetSide,
            _data.pointerFlipMode, _data.pointerPosMode);
        if (utility != null)
        {
            utility.WaitForButtonClick(_skinButton, Complete);
        }

        InputUtility.UnlockSpecialUi();
    }

    /// <summary>
    /// ShowTutorial tutorial step complete
    /// </summary>
    public override void Complete()
    {
        Main.SetCloseOnBackKeyState(false);

        Clear();
        // Restores raycasts on each recorded group, skipping any destroyed since, then empties the
        // list so a second Complete has nothing to restore.
        foreach (var canvasGroup in _canvasGroups)
        {
            if (canvasGroup != null)
            {
                canvasGroup.blocksRaycasts = true;
            }
        }
        _canvasGroups.Clear();

        if (window != null)
        {
            window.transform.GetComponentInChildren<ScrollRect>(true).enabled = true;
        }
        base.Complete();
    }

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

    protected override void OnWindowShow(WindowController windowController)
    {
        base.OnWindowShow(windowController);
        if (_pointer != null)
        {
            _pointer.gameObject.SetActive(false);
        }
    }

    protected override void OnAllWindowsClosed()
    {
        base.OnAllWindowsClosed();
        if (_pointer != null)
        {
            _pointer.gameObject.SetActive(true);
        }
    }
}
