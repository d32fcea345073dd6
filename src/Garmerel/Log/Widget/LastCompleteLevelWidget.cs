/*
 * Debug HUD widget that applies a typed number as the player's debug level progress, then
 * dismisses itself, reloads the location and closes the HUD. Listeners added in Initialize are
 * removed in OnDismiss, so the buttons do nothing after a dismissal until Initialize runs again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garmerel.Log.Widget
{
    public class LastCompleteLevelWidget : HUDWidget
    {
        [SerializeField] private Button _applyBtn;
        [SerializeField] private Button _cancelBtn;
        [SerializeField] private InputField _inputLevelField;

        public override void Initialize()
        {
            _applyBtn.onClick.AddListener(SetLevel);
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

        private void SetLevel()
        {
            try
            {
                // Empty or non-numeric text such as "12a" makes int.Parse throw. The catch then
                // logs an error and skips the remaining steps, so the widget stays open.
                UserData.Instance.levelProgress.SetDebugLevel(int.Parse(_inputLevelField.text));
                OnClose();
                SceneLoader.LoadLocation(null);
                HUDDelegate.Instance.CloseHUD();
            }
            catch
            {
                Debug.LogError("HUDDebug LastCompleteLevel: не верный формат!");
            }
        }

        void OnClose()
        {
            this.ParentNode.DismissWidgetFromCode();
        }
    }
}
