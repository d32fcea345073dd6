using UnityEngine;
using UnityEngine.UI;

namespace Garmerel.Log
{
    /// <summary>
    /// One entry of the debug HUD menu. A toggle node shows its widget while on; a button node runs
    /// OnClick (subclasses add the action and usually close the HUD) and shows its widget, if it
    /// has one. HUDDelegate shows only the nodes whose IsVisible is true.
    /// </summary>
    public class HUDNode : MonoBehaviour
    {
        [SerializeField] private Toggle _toggle;
        [SerializeField] private Button _button;
        [SerializeField] private HUDWidget _widget;

        private bool _isWidgetShown;

        private void Awake()
        {
            if (_toggle != null)
                _toggle.onValueChanged.AddListener(OnToggle);
            if (_button != null)
                _button.onClick.AddListener(OnClick);
        }

        public virtual void OnToggle(bool isOn)
        {
            if (isOn)
                ShowWidget();
            else
                DismissWidget();
        }

        public virtual void OnClick()
        {
            ShowWidget();
        }

        public virtual bool IsVisible()
        {
            return true;
        }

        /// <summary>
        /// Called by the widget's own buttons. A toggle node is switched off as well.
        /// </summary>
        public void DismissWidgetFromCode()
        {
            if (_toggle != null && _toggle.isOn)
                _toggle.isOn = false;

            DismissWidget();
        }

        private void ShowWidget()
        {
            if (_widget == null || _isWidgetShown)
                return;
            _isWidgetShown = true;

            _widget.ParentNode = this;
            _widget.gameObject.SetActive(true);
            _widget.Initialize();
            _widget.Draw();
        }

        private void DismissWidget()
        {
            if (_widget == null || !_isWidgetShown)
                return;
            _isWidgetShown = false;

            _widget.OnDismiss();
        }
    }
}
