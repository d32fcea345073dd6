/*
 * Fills a scroll bar with one element per quest in the user's quest range, tracks the user's
 * current quest and reports which quest is selected. Load creates the elements, sets the selection
 * callback, computes the furthest reachable index and starts the snapping, scrolling and
 * visibility coroutines. Load must run before the other public methods, which search the element
 * list it fills. Clicks on quests past the current one are ignored, and CompleteQuest plays the
 * completion animation on the current quest's element after a delay.
 */
using Assets.Scripts._Main.Main_screen.ScrollBar;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuestScrollBarController : ScrollBarController
{
    private QuestLibItem _currentQuest;
    private System.Action<QuestLibItem> _onElementChanged;

    public void Load(QuestLibItem currentQuest, Action<QuestLibItem> onElementChanged = null)
    {
        _currentQuest = currentQuest;

        // Ids are walked inclusively from the first to the last user quest; ids the library
        // returns null for are skipped, so list indexes need not match quest ids.
        var firstQuestId = UserData.Instance.quest.GetFirstQuest().id;
        var lastQuestId = UserData.Instance.quest.GetLastQuest().id;
        for (var i = firstQuestId; i <= lastQuestId; i++)
        {
            var questLib = QuestLibrary.Instance.GetItem(i);
            if (questLib == null) continue;
            LoadNextElement(questLib);
        }

        _onElementChanged = onElementChanged;
        onChange = OnElementChangeAction;

        // Runs after the list is filled, because the max index is a position in that list.
        ChangeMaxIndex();

        // The snap coroutine is not kept in a field; the other two are stored in inherited fields.
        MainBehavior.Instance.StartCoroutine(SnapToCurrentQuestEnumerator());
        _scrollBarCoroutine = MainBehavior.Instance.StartCoroutine(ScrollBarEnumerator());
        _visibleControlCoroutine = MainBehavior.Instance.StartCoroutine(VisibleControl());
    }

    /// <summary>
    /// Adapts a base-class element to its quest; a null element is passed on as null, and nothing
    /// happens when Load got no callback.
    /// </summary>
    private void OnElementChangeAction(ScrollbarElementMain elem)
    {
        if (_onElementChanged == null) return;

        if (elem == null)
        {
            _onElementChanged.Invoke(null);
            return;
        }

        _onElementChanged.Invoke((elem as QuestScrollBarElementMain).QuestLib);
    }

    public void CompleteQuest(float startDelay)
    {
        // Does nothing if the current quest has no element; otherwise the animation starts after
        // startDelay seconds, on this component's own coroutine runner.
        var element = _arrayOfElements.Find(o => (o as QuestScrollBarElementMain).QuestLib == _currentQuest);
        if (element == null)
        {
            return;
        }

        StartCoroutine(CompleteQuestEnumerator(element as QuestScrollBarElementMain, startDelay));
    }

    private IEnumerator CompleteQuestEnumerator(QuestScrollBarElementMain curElement, float delay)
    {
        yield return new WaitForSeconds(delay);
        curElement.CompleteQuest();
    }

    public void SetNewQuest(QuestLibItem currentQuest)
    {
        _currentQuest = currentQuest;
        ChangeMaxIndex();
    }

    protected override void ChangeMaxIndex()
    {
        // Index of the current quest in the element list, or -1 if absent; e.g. with quests 1 to
        // 10 all present and current quest 4 this is 3.
        _maxIndex = _arrayOfElements.FindIndex(o => (o as QuestScrollBarElementMain).QuestLib == _currentQuest);
    }

    private IEnumerator SnapToCurrentQuestEnumerator()
    {
        yield return new WaitForEndOfFrame();

        SnapToCurrentQuest();
        ChangeElementsVisualState();
    }

    public void LoadNextElement(QuestLibItem questLib)
    {
        var newElement = Instantiate(_elementPrefab, _content);
        _arrayOfElements.Add(newElement);

        (_arrayOfElements[_arrayOfElements.Count - 1] as QuestScrollBarElementMain)
            .Load(this, questLib, _currentQuest, _center, SnapToClickedQuest);
    }

    private void SnapToCurrentQuest()
    {
        var element = _arrayOfElements.Find(o => (o as QuestScrollBarElementMain).QuestLib == _currentQuest);
        if (element == null)
        {
            return;
        }

        SnapToElementImmediately(element);
    }

    public void SnapToClickedQuest(QuestLibItem clickedQuest)
    {
        // The flag is raised before the two-frame wait and lowered below only when the click is
        // rejected.
        _repositionByClick = true;
        StartCoroutine(SnapToClickedQuestEnumerator(clickedQuest));
    }

    private IEnumerator SnapToClickedQuestEnumerator(QuestLibItem clickedQuest)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        var index = _arrayOfElements.FindIndex(o => (o as QuestScrollBarElementMain).QuestLib == clickedQuest);
        // Rejects quests past the current one: with _maxIndex 3 a click on index 5 is dropped; if
        // the current quest is missing, _maxIndex is -1 and every click is dropped.
        if (index == -1 || index > _maxIndex)
        {
            _repositionByClick = false;
            yield break;
        }

        _clickedElement = _arrayOfElements[index] as QuestScrollBarElementMain;
        _minElementsNum = index;

        if (onChange != null)
        {
            OnElementChangeAction(_arrayOfElements[_minElementsNum]);
        }
    }

    protected override void ChangeElementsVisualState()
    {
        foreach (var e in _arrayOfElements)
        {
            // Scale is MAX_SCALE / (1 + distance / 5), floored at 1; e.g. distance 5 gives half of
            // MAX_SCALE unless that is below 1. The fade value is 0 when the scale equals
            // MAX_SCALE and rises as the scale falls.
            var change = Mathf.Max(1f, MAX_SCALE / (1f + e.DistanceToCenter / 5f));
            e.Rect.localScale = new Vector3(change, change, 1);

            (e as QuestScrollBarElementMain).SetBorderFade((MAX_SCALE - change) / 0.29999995f);
        }
    }
}
