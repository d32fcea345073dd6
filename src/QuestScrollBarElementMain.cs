/*
 * Wraps one quest entry for the base scroll-bar element: Load stores the quest, the controller,
 * the center transform and the click callback, and LoadElement later instantiates the controller's
 * inner prefab as a child and passes these on to its QuestScrollBarElement. Load has to come
 * first, since LoadElement reads the stored controller.
 */
using UnityEngine;
using Assets.Scripts._Main.Main_screen.ScrollBar;
using System;

public class QuestScrollBarElementMain : ScrollbarElementMain
{
    private Action<QuestLibItem> _onClickAction;

    private QuestLibItem _currentUserQuest;

    private QuestScrollBarController _questScrollBarController;
    private QuestScrollBarElement _questElem;

    public QuestLibItem QuestLib { get; private set; }

    protected override void SetVisualStatesParams()
    {
        VisualStates.main.AdditionalDistanceMultipiler = 0.5f;
    }

    public void Load(QuestScrollBarController scrollBar, QuestLibItem quest, QuestLibItem currentUserQuest,
        RectTransform center, Action<QuestLibItem> onClick)
    {
        _questScrollBarController = scrollBar;
        _currentUserQuest = currentUserQuest;
        QuestLib = quest;
        _center = center;

        this._onClickAction = onClick;
    }

    public override void LoadElement()
    {
        _elementGameobject = Instantiate(_questScrollBarController.ElementPrefabInside, this.transform);
        _questElem = _elementGameobject.GetComponent<QuestScrollBarElement>();
        Element = _questElem;

        _questElem.Load(QuestLib, _currentUserQuest, _onClickAction);
    }

    public void SetBorderFade(float val, float duration = 0)
    {
        // Until LoadElement has run there is no inner element, so this, CompleteQuest and Show do
        // nothing.
        if(_questElem != null)
        {
            _questElem.SetBorderFade(val, duration);
        }
    }

    public void CompleteQuest()
    {
        if (_questElem != null)
        {
            _questElem.CompleteQuest();
        }
    }

    public override void Show(bool visibleState)
    {
        if(_questElem != null)
        {
            _questElem.Show(visibleState);
        }
    }
}
