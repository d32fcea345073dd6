/*
 * Tutorial step on the level start window. It disables the boost buttons LevelStartBoostButton_3,
 * _2 and _8, points an arrow at StartButton and completes when that button is clicked. If the
 * window is instead closed by its button, the step restarts itself, removes its bubble and pointer
 * and has TutorialManager start JamHelper. Complete and the close handler both unsubscribe from
 * the close event, so the close handler runs at most once.
 */
using UnityEngine;
using UnityEngine.UI;

// тьютор первого запуска игры после помощи Джама
public class StartWithJamHelper : TutorialStep
{
    private ClickData _data;
    private UiPointerController _pointer;

    public StartWithJamHelper(int levelId) : base(levelId, TutorialScene.Unknow)
    {
    }

    protected override void Init()
    {
        saveStep = false;
        _data = new ClickData
        {
            showHider = false,
            bubbleText = Localization.Instance.locale.tutorial.location.startWithJamHelper,
            bubbleSide = ObjectSide.Top,
            uiElementName = "StartButton"
        };

        var pieButton = GameObject.Find("LevelStartBoostButton_3");
        var boomerangButton = GameObject.Find("LevelStartBoostButton_2");
        var colorBombButton = GameObject.Find("LevelStartBoostButton_8");
        // Each boost button is disabled only if it is found; missing buttons are skipped.
        if (pieButton != null)
        {
            pieButton.GetComponent<Button>().interactable = false;
        }
        if (boomerangButton != null)
        {
            boomerangButton.GetComponent<Button>().interactable = false;
        }
        if (colorBombButton != null)
        {
            colorBombButton.GetComponent<Button>().interactable = false;
        }
        LevelStartWindow.OnCloseByButton += OnAllWindowsClosed;
        Show();
    }

    protected override void Show()
    {
        var ctl = GameObject.Find(_data.uiElementName);
        // Without StartButton there is nothing to point at, so the step completes immediately.
        // Complete still removes the close handler.
        if (ctl == null)
        {
            Complete();
            return;
        }

        string text = Localization.Instance.locale.tutorial.location.startWithJamHelper;
        bubble = WindowsManager.Instance.ShowTutorialBubble(text);
        bubble.MoveToSide(ObjectSide.Top);
        _pointer = utility.PointArrowToUiElement(ctl, ObjectSide.LowerLeft, ObjectFlipMode.Right,
            ObjectPositionMode.VeryClose);

        if (utility != null)
        {
            utility.WaitForButtonClick(ctl.transform.GetComponentInChildren<UnityEngine.UI.Button>(), Complete);
        }
    }

    public override void Complete()
    {
        LevelStartWindow.OnCloseByButton -= OnAllWindowsClosed;

        if (bubble != null)
        {
            bubble.Close();
        }

        if (_pointer != null && _pointer.gameObject != null)
        {
            GameObject.Destroy(_pointer.gameObject);
        }

        base.Complete();
    }

    /// <summary>
    /// The bubble and pointer objects are destroyed directly rather than closed, and then JamHelper
    /// is started in the main story.
    /// </summary>
    protected void OnAllWindowsClosed()
    {
        RestartStep();
        LevelStartWindow.OnCloseByButton -= OnAllWindowsClosed;
        if(bubble != null && bubble.gameObject != null)
        {
            GameObject.Destroy(bubble.gameObject);
        }
        if(_pointer != null && _pointer.gameObject != null)
        {
            GameObject.Destroy(_pointer.gameObject);
        }
        TutorialManager.Instance.StartStep<JamHelper>(UserTutorialData.EStory.MainStory);
    }
}
