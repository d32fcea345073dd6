/*
 * Guides the player through the free skin chest window: it blocks every button in the window
 * except the back and OK buttons, points at OK when the chest drop raises its start-end event, and
 * moves the hint to the back button after OK is pressed and the drop ends. Window events set the
 * order: OnStartDropEndAction calls ShowBubble, an OK click calls Show, OnEndDropAction calls
 * ShowAfterEnd, and a back click or the window closing calls Complete. Complete restores the
 * blocked buttons and runs its body only once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Реклама бесплатных скинов для питомца. ШАГ: посоветовать взять скины бесплатно
/// </summary>
public class AfterOpenFreeSkinChest : TutorialStep
{
    private ClickData _data;
    private UiPointerController _pointerClose; // указатель на кнопку закрытия DialogWindow
    private UiPointerController _pointerOk; // указатель на кнопку Ок окна бесплатных скинов
    private bool _hasQuestAnimation;

    private LocationUI _ui;
    private Button _backButton; // кнопка закрытия DialogWindow
    private Button _okButton; // кнопка Ок окна бесплатных скинов

    private List<Button> _deactivateButtonsList = new List<Button>(); // buttons to deactivate
    private List<CanvasGroup> _canvasGroups = new List<CanvasGroup>(); // временное хранилище ссылок на актиные кнопки окна DialogWindow

    /// <summary>
    /// Guards Complete, which several paths can reach: no window in Init, no back button in Show,
    /// the back button click and the window close callback.
    /// </summary>
    private bool _completeCalled;

    public AfterOpenFreeSkinChest(int levelId) : base(levelId, TutorialScene.Unknow)
    {
    }

    protected override void Init()
    {
        PhrasesManager.Instance.MutePets();
        saveStep = true;
        _data = new ClickData()
        {
            bubbleText = Localization.Instance.locale.tutorial.location.closeSkinShop,
            bubbleSide = ObjectSide.UpperLeft,
            pointerFlipMode = ObjectFlipMode.Left,
            pointerTargetSide = ObjectSide.LowerRight,
            pointerOwnPos = new Vector2(145, 115)
        };
        // Without an open skin chest window there is nothing to point at, so the step finishes at
        // once.
        window = Object.FindObjectOfType<SkinChestsWindow>();
        if (window != null)
        {
            Preparations(window);
        }
        else
        {
            Complete();
        }
    }

    /// <summary>
    /// Подготовка к началу
    /// </summary>
    private void Preparations(WindowController window) // window must be SkinChestsWindow
    {
        Main.SetCloseOnBackKeyState(true);
        // Includes inactive buttons. Buttons are matched by exact object name, and the two matches
        // are kept clickable and left out of the restore list.
        _deactivateButtonsList = window.transform.GetComponentsInChildren<Button>(true).ToList();
        foreach (var button in _deactivateButtonsList)
        {
            if (button.name.Equals("BackButton"))
            {
                _backButton = button;
                continue;
            }
            if (button.name.Equals("OkButton"))
            {
                _okButton = button;
                continue;
            }
            // Every other button gets a CanvasGroup with raycasts off, which stops clicks on it
            // and its children; Complete turns raycasts back on for each group kept in
            // _canvasGroups.
            button.gameObject.AddComponent<CanvasGroup>();
            var canvasGroup = button.GetComponent<CanvasGroup>();
            canvasGroup.blocksRaycasts = false;
            _canvasGroups.Add(canvasGroup);
        }
        // Unsubscribing before subscribing keeps a single ShowBubble handler on the window.
        if (window != null)
        {
            (window as SkinChestsWindow).OnStartDropEndAction -= ShowBubble;
            (window as SkinChestsWindow).OnStartDropEndAction += ShowBubble;
        }
        // Show runs on an OK click; its first line removes every listener added to OK by code,
        // this one included, so further OK clicks do not call it again.
        _okButton.onClick.AddListener(Show);
    }

    /// <summary>
    /// Showing the tutorial bubble and pointer
    /// </summary>
    protected override void Show()
    {
        _okButton.onClick.RemoveAllListeners();
        if (_backButton == null)
        {
            Complete();
            return;
        }
        // The back button pointer is built now but hidden until ShowAfterEnd, so it does not
        // appear while the drop is still running.
        _pointerClose = utility.PointArrowToUiElement(_backButton.gameObject, _data.pointerTargetSide,
            _data.pointerFlipMode, _data.pointerPosMode, _data.pointerOwnPos);
        _pointerClose.gameObject.SetActive(false);
        if (_pointerOk != null && _pointerOk.gameObject != null)
        {
            _pointerOk.gameObject.SetActive(false);
        }
        if (bubble != null)
        {
            bubble.gameObject.SetActive(false);
        }
        if (utility != null)
        {
            // A back click completes the step even if the drop has not ended yet.
            utility.WaitForButtonClick(_backButton, Complete);
        }
        if (window != null)
        {
            (window as SkinChestsWindow).OnEndDropAction -= ShowAfterEnd;
            (window as SkinChestsWindow).OnEndDropAction += ShowAfterEnd;
        }
    }

    /// <summary>
    /// Unsubscribes itself first, so it acts once; the bubble and OK pointer it creates are hidden
    /// again by Show.
    /// </summary>
    private void ShowBubble()
    {
        if (window == null)
        {
            return;
        }
        (window as SkinChestsWindow).OnStartDropEndAction -= ShowBubble;
        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);
        // The OK pointer uses its own fixed side, flip and VeryClose settings; the values in _data
        // are used for the back button pointer.
        _pointerOk = utility.PointArrowToUiElement(_okButton.gameObject, ObjectSide.Right,
            ObjectFlipMode.Left, ObjectPositionMode.VeryClose);
    }

    private void ShowAfterEnd()
    {
        Main.SetCloseOnBackKeyState(true);
        if (window != null)
        {
            (window as SkinChestsWindow).OnEndDropAction -= ShowAfterEnd;
        }
        if (bubble != null)
        {
            bubble.gameObject.SetActive(false);
        }
        
        if (_pointerClose != null)
        {
            _pointerClose.gameObject.SetActive(true);
        }
        if (window != null)
        {
            // Closing the window also completes the step; OnCloseWindow unsubscribes itself before
            // calling Complete.
            window.OnCloseDone += OnCloseWindow;
        }
    }

    private void OnCloseWindow(WindowController window)
    {
        window.OnCloseDone -= OnCloseWindow;

        Complete();
    }

    /// <summary>
    /// ShowTutorial tutorial step complete
    /// </summary>
    public override void Complete()
    {
        if (_completeCalled)
        {
            return;
        }
        _completeCalled = true;
        Clear();
        // Re-enables raycasts on each button blocked in Preparations; the groups themselves stay
        // attached to the buttons.
        foreach (var canvasGroup in _canvasGroups)
        {
            canvasGroup.blocksRaycasts = true;
        }
        Main.SetCloseOnBackKeyState(false);
        base.Complete();
    }

    private void Clear()
    {
        if (_pointerClose != null && _pointerClose.gameObject != null)
        {
            Object.Destroy(_pointerClose.gameObject);
        }
        if (_pointerOk != null && _pointerOk.gameObject != null)
        {
            Object.Destroy(_pointerOk.gameObject);
        }
        if (bubble != null)
        {
            bubble.Close();
        }
    }

    /// <summary>
    /// While another window shows, the back button pointer is hidden, and OnAllWindowsClosed shows
    /// it again; both act only once Show has created it.
    /// </summary>
    protected override void OnWindowShow(WindowController windowController)
    {
        base.OnWindowShow(windowController);
        if (_pointerClose != null)
        {
            _pointerClose.gameObject.SetActive(false);
        }
    }

    protected override void OnAllWindowsClosed()
    {
        base.OnAllWindowsClosed();
        if (_pointerClose != null)
        {
            _pointerClose.gameObject.SetActive(true);
        }
    }
}
