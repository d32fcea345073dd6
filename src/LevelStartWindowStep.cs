/*
 * Takes the player through the level-start window for this step's level. The close button is
 * hidden, and after the window's opening animation an arrow points at "StartButton"; a click on it
 * completes the step. If the window is not open yet, the step waits for WindowsManager to begin
 * showing a LevelStartWindow. If the window closes some other way, OnClose clicks the start button
 * in code.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LevelStartWindowStep : TutorialStep
{
    private ClickData _data;

    private UiPointerController _pointer;

    public LevelStartWindowStep(int levelId) : base(levelId, TutorialScene.LocationUI)
    {
    }

    protected override void Init()
    {
        saveStep = false;
        _data = new ClickData
        {
            uiElementName = "StartButton",
            pointerTargetSide = ObjectSide.Left,
            showHider = false
        };

        // A close button that can be found means the window is already on screen, so it is hidden
        // now and only the opening animation is awaited.
        var closeButton = GameObject.Find("CloseButton");
        if (closeButton != null)
        {
            closeButton.SetActive(false);
            LevelStartWindow.OnAnimDone += DelayedStart;
        }
        else
        {
            // Remove-then-add keeps a single subscription if Init runs more than once.
            WindowsManager.Instance.OnWindowBeginShow -= OnWindowBeginShow;
            WindowsManager.Instance.OnWindowBeginShow += OnWindowBeginShow;
        }
    }

    private void OnWindowBeginShow(WindowController window)
    {
        if (window is LevelStartWindow)
        {
            WindowsManager.Instance.OnWindowBeginShow -= OnWindowBeginShow;
            var closeButton = GameObject.Find("CloseButton");
            if (closeButton != null)
            {
                closeButton.SetActive(false);
            }
            LevelStartWindow.OnAnimDone += DelayedStart;
        }
    }

    protected override void Show()
    {
        var uiElement = GameObject.Find(_data.uiElementName);
        _pointer = utility.PointArrowToUiElement(uiElement, _data.pointerTargetSide, ObjectFlipMode.Right);
        if (utility != null)
        {
            utility.WaitForButtonClick(uiElement.transform.GetComponentInChildren<Button>(), Complete);
        }
        base.Show();
    }


    private void DelayedStart(LevelLibItem levelLibItem)
    {
        // The animation event fires for any level; only the item whose order equals LevelId
        // proceeds, so order 3 with LevelId 5 is ignored and the handler stays attached.
        if (levelLibItem.order != LevelId)
            return;

        LevelStartWindow.OnAnimDone -= DelayedStart;
        // The last opened window is taken as the level-start window whose animation has just
        // finished.
        window = WindowsManager.Instance.GetLasOpened();
        window.GetComponent<LevelStartWindow>().AlwaysPlayLevel();
        window.OnCloseDone += OnClose;
        Show();
    }

    private void OnClose(WindowController window)
    {
        window.OnCloseDone -= OnClose;
        var uiElement = GameObject.Find(_data.uiElementName);
        // When the window finishes closing, the start button's onClick is invoked in code, so the
        // level still starts.
        uiElement.transform.GetComponentInChildren<Button>().onClick.Invoke();
    }

    private void Clear()
    {
        if (_pointer != null && _pointer.gameObject != null)
            Object.Destroy(_pointer.gameObject);
    }

    public override void Complete()
    {
        LevelStartWindow.OnAnimDone -= DelayedStart;
        WindowsManager.Instance.OnWindowBeginShow -= OnWindowBeginShow;
        Clear();
        base.Complete();
    }
}
