/*
 * Debug HUD widget that opens the level start window for a typed level number, then dismisses
 * itself and closes the HUD.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garmerel.Log.Widget
{
    public class PlayLevelWidget : HUDWidget
    {
        [SerializeField] private Button _applyBtn;
        [SerializeField] private Button _cancelBtn;
        [SerializeField] private InputField _inputLevelField;

        public override void Initialize()
        {
            _applyBtn.onClick.AddListener(OpenLevel);
            _cancelBtn.onClick.AddListener(OnClose);
        }

        public override void Draw()
        {
        }

        public override void OnDismiss()
        {
            base.OnDismiss();
            _applyBtn.onClick.RemoveAllListeners();
            _cancelBtn.onClick.RemoveAllListeners();
        }

        private void OpenLevel()
        {
            // Empty or non-numeric input makes int.Parse throw out of the click handler before the
            // widget is dismissed or the HUD closed.
            WindowsManager.Instance.ShowLevelStartWindow(int.Parse(_inputLevelField.text), null, false);
            OnClose();
            HUDDelegate.Instance.CloseHUD();
        }

        void OnClose()
        {
            this.ParentNode.DismissWidgetFromCode();
        }
    }
}
