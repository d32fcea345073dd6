/*
 * Points the player at the skin button on the pet card in the second slot of the pet panel. It
 * waits for the panel, either already open or the next one WindowsManager starts showing, then for
 * its cards to finish appearing, and after a short delay blocks every button and every other card
 * with CanvasGroups and stops scrolling. Show places the bubble and pointer on the target and
 * completes on its click, and Complete restores raycasts and scrolling. The step is not saved.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Showing step 1
/// </summary>
public class ClickOnNewSkin : TutorialStep
{
    private ClickData _data;
    private UiPointerController _pointer;
    private bool _hasQuestAnimation;

    private LocationUI _ui;
    private Button _skinButton;

    private List<CanvasGroup> _canvasGroups = new List<CanvasGroup>(); // временное хранилище ссылок на актиные кнопки окна PetWindow

    public ClickOnNewSkin(int levelId) : base(levelId, TutorialScene.Unknow)
    {
    }

    protected override void Init()
    {
        PhrasesManager.Instance.MutePets();
        saveStep = false;
        _data = new ClickData()
        {
            uiElementName = "DailyBonusButton",
            bubbleText = Localization.Instance.locale.tutorial.location.clickOnNewSkin,
            bubbleSide = ObjectSide.UpperLeft,
            pointerFlipMode = ObjectFlipMode.Left,
            pointerTargetSide = ObjectSide.UpperRight
        };

        window = Object.FindObjectOfType<PetPanel>();

        // Touch gestures are locked from the start of the step, before the panel is found; the
        // back key setting is reset in Complete.
        InputUtility.LockLeanTouch();
        Main.SetCloseOnBackKeyState(true);
        
        if (window != null) // если PetWindow окно уже запущено
        {
            Debug.LogWarning("### window already exist");
            // Special UI stays locked until Show has placed the hint or finds no target.
            InputUtility.LockSpecialUi();
            (window as PetPanel).OnCardsShown -= OnWindowShowAnimDone;
            (window as PetPanel).OnCardsShown += OnWindowShowAnimDone;
        }
        else
        {
            Debug.LogWarning("####### OnPetPanelBeginShow set callback");
            WindowsManager.Instance.OnWindowBeginShow -= OnWindowBeginShow;
            WindowsManager.Instance.OnWindowBeginShow += OnWindowBeginShow;
        }
    }

    /// <summary>
    /// Ignores every window except a PetPanel; the first one unsubscribes this handler and becomes
    /// the step's window.
    /// </summary>
    private void OnWindowBeginShow(WindowController window)
    {
        if ((window is PetPanel))
        {
            WindowsManager.Instance.OnWindowBeginShow -= OnWindowBeginShow;
            InputUtility.LockSpecialUi();
            this.window = window;
            Debug.LogWarning("### on window show anim done");

            (window as PetPanel).OnCardsShown -= OnWindowShowAnimDone;
            (window as PetPanel).OnCardsShown += OnWindowShowAnimDone;
        }
    }

    private void OnWindowShowAnimDone()
    {
        Debug.LogWarning("### on window show anim done");
        if (window == null)
        {
            return;
        }
        (window as PetPanel).OnCardsShown -= OnWindowShowAnimDone;
        // Runs the coroutine on the MainBehavior singleton, so the delay inside it starts only
        // after OnCardsShown has fired.
        SingletonBehavior<MainBehavior>.Instance.StartCoroutine(Preparations());
    }

    private IEnumerator Preparations()
    {
        yield return new WaitForSeconds(0.3f);
        HorizontalLayoutGroup content = window.transform.GetComponentInChildren<HorizontalLayoutGroup>(true);

        // Includes inactive buttons. Every button, the target included, gets a raycast-blocking
        // CanvasGroup here; the target's group is removed in the loop below.
        var allButtons = window.transform.GetComponentsInChildren<Button>(true);

        foreach (var button in allButtons)
        {
            button.gameObject.AddComponent<CanvasGroup>();
            var canvas = button.GetComponent<CanvasGroup>();
            _canvasGroups.Add(canvas);
            canvas.blocksRaycasts = false;
        }

        // store bun and veil active pets
        Debug.LogWarning("####### content.transform.childCount: " + content.transform.childCount + " name: " + content.name);
        // Children of the layout group are pet cards. With four cards, indexes 0, 2 and 3 get
        // blocking groups, and index 1 supplies _skinButton as its first Button in depth order.
        for (int i = 0; i < content.transform.childCount; i++)
        {
            Transform obj = content.transform.GetChild(i);
            if (i == 1) // bun
            {
                _skinButton = obj.GetComponentInChildren<Button>(true);
                var canvasGroup = _skinButton.gameObject.GetComponent<CanvasGroup>();
                if (canvasGroup != null)
                {
                    // Removing the group lifts the block added to this button in the first loop;
                    // Object.Destroy takes effect at the end of the current frame.
                    Object.Destroy(canvasGroup);
                }
                continue;
            }
            obj.gameObject.AddComponent<CanvasGroup>();
            var canvas = obj.GetComponent<CanvasGroup>();
            _canvasGroups.Add(canvas);
            canvas.blocksRaycasts = false;
        }
        // Scrolling is off so the cards stay where the pointer was placed; Complete turns it back
        // on.
        window.transform.GetComponentInChildren<ScrollRect>(true).enabled = false;
        Show();
    }

    /// <summary>
    /// Showing the tutorial bubble and pointer
    /// </summary>
    protected override void Show()
    {
        // No target card means nothing to point at, so special UI is unlocked and the step
        // finishes.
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
        // Null checks skip groups destroyed since they were listed, such as the one removed from
        // the target button.
        foreach (var canvasGroup in _canvasGroups)
        {
            if (canvasGroup != null)
            {
                canvasGroup.blocksRaycasts = true;
            }
        }
        // Emptying the list keeps a later Complete from touching these groups again.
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

    /// <summary>
    /// The pointer is hidden while another window shows and shown again once all windows close.
    /// </summary>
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
