using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts._Main.Main_screen.ScrollBar
{
    /// <summary>
    /// Horizontal strip of ScrollbarElementMain slots under _content. While no finger is down it
    /// glides the content so that the slot nearest to _center sits on it, never past _maxIndex, and
    /// reports a new nearest slot through onChange. Subclasses fill _arrayOfElements and start
    /// ScrollBarEnumerator and VisibleControl as coroutines.
    /// </summary>
    public class ScrollBarController : MonoBehaviour
    {
        /// <summary>
        /// Scale of the centred slot; slots further away shrink towards 1.
        /// </summary>
        protected const float MAX_SCALE = 1.3f;
        /// <summary>
        /// Slots within this many slot widths of the centre (times 1 + the slot's additional
        /// multiplier) have their card shown.
        /// </summary>
        private const float VISIBLE_DISTANCE = 3f;
        /// <summary>
        /// Share of the remaining offset covered per second while gliding.
        /// </summary>
        private const float SNAP_SPEED = 10f;
        private const float SNAP_EPSILON = 1f;

        [SerializeField] protected ScrollbarElementMain _elementPrefab;
        [SerializeField] protected Transform _content;
        [SerializeField] protected RectTransform _center;
        [SerializeField] private GameObject _elementPrefabInside;

        protected List<ScrollbarElementMain> _arrayOfElements = new List<ScrollbarElementMain>();
        protected Action<ScrollbarElementMain> onChange;
        protected Coroutine _scrollBarCoroutine;
        protected Coroutine _visibleControlCoroutine;

        /// <summary>
        /// Last slot the strip may rest on; -1 means no limit.
        /// </summary>
        protected int _maxIndex = -1;
        /// <summary>
        /// Index of the slot the strip rests on, as last reported through onChange.
        /// </summary>
        protected int _minElementsNum;
        /// <summary>
        /// Set while the strip glides to _clickedElement rather than to the nearest slot.
        /// </summary>
        protected bool _repositionByClick;
        protected ScrollbarElementMain _clickedElement;

        private bool _isPressed;

        /// <summary>
        /// Card prefab that slots instantiate in LoadElement.
        /// </summary>
        public GameObject ElementPrefabInside
        {
            get { return _elementPrefabInside; }
        }

        protected IEnumerator ScrollBarEnumerator()
        {
            while (this != null)
            {
                if (Input.GetMouseButtonDown(0))
                    _isPressed = true;
                if (Input.GetMouseButtonUp(0))
                    _isPressed = false;

                if (_arrayOfElements.Count > 0 && _center != null && _content != null)
                {
                    UpdateScroll();
                    ChangeElementsVisualState();
                }

                yield return null;
            }
        }

        private void UpdateScroll()
        {
            int nearest = GetNearestIndex();
            int limit = GetLastAllowedIndex();

            ScrollbarElementMain target;
            if (_repositionByClick && _clickedElement != null)
                target = _clickedElement;
            else
                target = _arrayOfElements[Mathf.Min(nearest, limit)];

            if (!_isPressed && target != null)
            {
                float offset = _center.position.x - target.Rect.position.x;
                if (Mathf.Abs(offset) <= SNAP_EPSILON)
                {
                    MoveContent(offset);
                    _repositionByClick = false;
                    _clickedElement = null;
                }
                else
                {
                    MoveContent(offset * Mathf.Min(1f, Time.deltaTime * SNAP_SPEED));
                }
            }

            if (!_repositionByClick && nearest != _minElementsNum && nearest <= limit)
            {
                _minElementsNum = nearest;
                if (onChange != null)
                    onChange(_arrayOfElements[nearest]);
            }
        }

        protected IEnumerator VisibleControl()
        {
            while (this != null)
            {
                foreach (var element in _arrayOfElements)
                {
                    if (element == null)
                        continue;

                    var state = element.VisualStates.main;
                    state.SetVisible(element.DistanceToCenter <= VISIBLE_DISTANCE * (1f + state.AdditionalDistanceMultipiler));
                }

                yield return null;
            }
        }

        protected void SnapToElementImmediately(ScrollbarElementMain element)
        {
            if (element == null || _center == null || _content == null)
                return;

            MoveContent(_center.position.x - element.Rect.position.x);

            int index = _arrayOfElements.IndexOf(element);
            if (index >= 0)
                _minElementsNum = index;
        }

        /// <summary>
        /// Sets the last slot the strip may rest on. By default every slot is allowed.
        /// </summary>
        protected virtual void ChangeMaxIndex()
        {
            _maxIndex = _arrayOfElements.Count - 1;
        }

        /// <summary>
        /// Enlarges the slots near the centre: MAX_SCALE at distance 0, never below 1.
        /// </summary>
        protected virtual void ChangeElementsVisualState()
        {
            foreach (var e in _arrayOfElements)
            {
                if (e == null)
                    continue;

                var change = Mathf.Max(1f, MAX_SCALE / (1f + e.DistanceToCenter / 5f));
                e.Rect.localScale = new Vector3(change, change, 1);
            }
        }

        private int GetNearestIndex()
        {
            int nearest = 0;
            float best = float.MaxValue;
            for (int i = 0; i < _arrayOfElements.Count; i++)
            {
                if (_arrayOfElements[i] == null)
                    continue;

                float distance = _arrayOfElements[i].DistanceToCenter;
                if (distance < best)
                {
                    best = distance;
                    nearest = i;
                }
            }
            return nearest;
        }

        private int GetLastAllowedIndex()
        {
            if (_maxIndex < 0 || _maxIndex >= _arrayOfElements.Count)
                return _arrayOfElements.Count - 1;
            return _maxIndex;
        }

        private void MoveContent(float dx)
        {
            Vector3 position = _content.position;
            position.x += dx;
            _content.position = position;
        }
    }
}
