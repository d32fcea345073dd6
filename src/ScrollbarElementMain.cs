using UnityEngine;

/// <summary>
/// Slot of a ScrollBarController. The card inside (Element) is created by LoadElement the first
/// time the slot comes near the centre; VisualStates.main tracks whether it is shown.
/// </summary>
public class ScrollbarElementMain : MonoBehaviour
{
    /// <summary>
    /// Visual states of a slot. Only main, its visibility, is used.
    /// </summary>
    public class ElementVisualStates
    {
        public ScrollBar.IScrollbarElementVisibleState main;
    }

    /// <summary>
    /// Loads the card on first show and passes every change of visibility on to the slot.
    /// </summary>
    private class ElementVisibleState : ScrollBar.IScrollbarElementVisibleState
    {
        public ElementVisibleState(ScrollbarElementMain elementMain)
        {
            ElementMain = elementMain;
        }

        public ScrollbarElementMain ElementMain { get; private set; }

        public bool VisibleState { get; private set; }

        public float AdditionalDistanceMultipiler { get; set; }

        public void SetVisible(bool state)
        {
            if (state && !ElementMain.IsElementLoaded)
                ElementMain.LoadElement();

            if (VisibleState == state)
                return;

            VisibleState = state;
            ElementMain.Show(state);
        }
    }

    protected RectTransform _center;
    protected GameObject _elementGameobject;

    private RectTransform _rect;
    private ElementVisualStates _visualStates;

    public IScrollBarElement Element { get; set; }

    public RectTransform Rect
    {
        get
        {
            if (_rect == null)
                _rect = GetComponent<RectTransform>();
            return _rect;
        }
    }

    public ElementVisualStates VisualStates
    {
        get
        {
            if (_visualStates == null)
            {
                _visualStates = new ElementVisualStates { main = new ElementVisibleState(this) };
                SetVisualStatesParams();
            }
            return _visualStates;
        }
    }

    /// <summary>
    /// Horizontal distance to the scroll bar's centre, in slot widths: 0 for the centred slot, 1
    /// for its neighbours.
    /// </summary>
    public float DistanceToCenter
    {
        get
        {
            if (_center == null)
                return 0;

            float width = Rect.sizeDelta.x > 0 ? Rect.sizeDelta.x : 1f;
            return Mathf.Abs(Rect.position.x - _center.position.x) / width;
        }
    }

    public bool IsElementLoaded
    {
        get { return _elementGameobject != null; }
    }

    protected virtual void SetVisualStatesParams()
    {
    }

    public virtual void LoadElement()
    {
    }

    public virtual void Show(bool visibleState)
    {
        if (Element != null)
            Element.Show(visibleState);
    }
}
