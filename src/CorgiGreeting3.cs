/*
 * Third greeting step, laid out like CorgiGreeting2 but with a 3-second gap between the bubble and
 * the branch. With the location UI visible, an arrow points at PlayButton, whose click both starts
 * the player's current level and completes the step. Otherwise the step completes after 5 seconds
 * or on any click from 2 seconds on. Every coroutine it starts is kept in _coroutines, so Complete
 * can stop them all before closing the bubble and destroying the pointer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

// тьютор первого запуска игры корги
public class CorgiGreeting3 : TutorialStep
{
    private TutorialTapController _tapPanel;
    private UiPointerController _pointer;

    /// <summary>
    /// Holds the show sequence and the auto-complete timer; Complete stops each entry.
    /// </summary>
    private readonly List<Coroutine> _coroutines = new List<Coroutine>();

    public CorgiGreeting3(int levelId) : base(levelId, TutorialScene.LocationUI)
    {
    }

    protected override void Init()
    {
        saveStep = false;
        Show();
    }

    protected override void Show()
    {
        _coroutines.Add(MainBehavior.Instance.StartCoroutine(ShowEnumerator()));
    }

    private IEnumerator ShowEnumerator()
    {
        yield return new WaitForSeconds(1);
        ShowBubble();
        yield return new WaitForSeconds(3);
        var ui = Object.FindObjectOfType<LocationUI>();
        if (ui.IsUiVisible)
        {
            var ctl = GameObject.Find("PlayButton");
            _pointer = utility.PointArrowToUiElement(ctl, ObjectSide.UpperLeft, ObjectFlipMode.Right,
                ObjectPositionMode.Close);

            var button = ctl.transform.GetComponentInChildren<UnityEngine.UI.Button>();
            // Existing listeners are removed so a PlayButton click runs StartLevel in place of its
            // previous handler. WaitForButtonClick is then registered on the same button to
            // complete the step.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(StartLevel);
            utility.WaitForButtonClick(ctl.transform.GetComponentInChildren<UnityEngine.UI.Button>(), Complete);
        }
        else
        {
            _coroutines.Add(MainBehavior.Instance.StartCoroutine(HideBubbleEnumerator()));
            yield return new WaitForSeconds(2);
            utility.WaitForAnyClick(Complete, TutorialUtility.WaitForClickType.onUp);
        }
    }

    private void StartLevel()
    {
        // UI on the current canvas is locked first. The level to load is then taken from the
        // player's current level in UserData, with an empty start boost list.
        InputUtility.LockUi(WindowsManager.Instance.GetCurrentCanvas());
        LevelScreen.levelId = UserData.Instance.levelProgress.GetCurrentLevel().id;
        LevelScreen.startBoosts = new List<BoostLibItem>();
        SceneLoader.LoadLevel();
    }

    private void ShowBubble()
    {
        bubble = WindowsManager.Instance.ShowTutorialBubble(Localization.Instance.locale.tutorial.location.corgiGreeting3);
        bubble.MoveToSide(ObjectSide.Top);
    }

    private IEnumerator HideBubbleEnumerator()
    {
        yield return new WaitForSeconds(5);
        Complete();
    }

    public override void Complete()
    {
        foreach (var coroutine in _coroutines)
        {
            MainBehavior.Instance.StopCoroutine(coroutine);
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
