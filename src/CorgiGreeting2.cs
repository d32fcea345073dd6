/*
 * Second greeting step. One second after Show a bubble appears, and one second later the step
 * branches on whether the location UI is visible. With the UI visible, an arrow points at
 * PlayButton and clicking it completes the step. Otherwise the step completes on a 5-second timer
 * or on any click accepted from 2 seconds on, whichever comes first. Complete removes the bubble,
 * pointer and timer, and if CorgiGreeting1 set needAutoStartLevel, it loads level 1 with no start
 * boosts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

// тьютор первого запуска игры корги
public class CorgiGreeting2 : TutorialStep
{
    /// <summary>
    /// Static, so CorgiGreeting1 can set it before this step exists. Complete clears it after use,
    /// so the auto start happens once.
    /// </summary>
    public static bool needAutoStartLevel = false;
    private TutorialTapController _tapPanel;
    private Coroutine _coroutine;
    private UiPointerController _pointer;

    public CorgiGreeting2(int levelId) : base(levelId, TutorialScene.Unknow)
    {
    }

    protected override void Init()
    {
        saveStep = false;
        Show();
    }

    protected override void Show()
    {
        MainBehavior.Instance.StartCoroutine(ShowEnumerator());
    }

    private IEnumerator ShowEnumerator()
    {
        yield return new WaitForSeconds(1);
        ShowBubble();
        yield return new WaitForSeconds(1);
        var ui = Object.FindObjectOfType<LocationUI>();
        if (ui.IsUiVisible)
        {
            var ctl = GameObject.Find("PlayButton");
            _pointer = utility.PointArrowToUiElement(ctl, ObjectSide.UpperLeft, ObjectFlipMode.Right, 
                ObjectPositionMode.Close);
            utility.WaitForButtonClick(ctl.transform.GetComponentInChildren<UnityEngine.UI.Button>(), Complete);
        }
        else
        {
            // Kept so Complete can stop the 5-second timer when a click ends the step first.
            _coroutine = MainBehavior.Instance.StartCoroutine(HideBubbleEnumerator());
            yield return new WaitForSeconds(2);
            utility.WaitForAnyClick(Complete, TutorialUtility.WaitForClickType.onUp);
        }
    }

    private void ShowBubble()
    {
        bubble = WindowsManager.Instance.ShowTutorialBubble(Localization.Instance.locale.tutorial.location.corgiGreeting2);
        bubble.MoveToSide(ObjectSide.Top);
    }

    private IEnumerator HideBubbleEnumerator()
    {
        yield return new WaitForSeconds(5);
        Complete();
    }

    public override void Complete()
    {
        if (_coroutine != null)
        {
            MainBehavior.Instance.StopCoroutine(_coroutine);
        }

        if (bubble != null)
        {
            bubble.Close();
        }

        if (_tapPanel != null)
        {
            _tapPanel.Close();
        }

        if (_pointer != null && _pointer.gameObject != null)
        {
            Object.Destroy(_pointer.gameObject);
        }

        if (needAutoStartLevel)
        {
            LevelScreen.levelId = 1;
            LevelScreen.startBoosts = new List<BoostLibItem>();
            SceneLoader.LoadLevel();
        }

        needAutoStartLevel = false;
        base.Complete();
    }

    /// <summary>
    /// The pointer is hidden whenever a window is shown and made visible again by
    /// OnAllWindowsClosed.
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
