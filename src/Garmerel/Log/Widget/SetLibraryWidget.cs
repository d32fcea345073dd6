/*
 * Debug HUD widget that stores a typed library name in the "currentLib" player preference, resets
 * the library manager and reloads through the "Load" scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Garmerel.Log.Widget
{
    public class SetLibraryWidget : HUDWidget
    {
        [SerializeField] private Button _applyBtn;
        [SerializeField] private Button _cancelBtn;
        [SerializeField] private InputField _inputLevelField;

        public override void Initialize()
        {
            _applyBtn.onClick.AddListener(SetLibrary);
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

        private void SetLibrary()
        {
            // The text is saved as typed, even when empty, before the library state is reset and
            // the scene is loaded.
            PlayerPrefs.SetString("currentLib", _inputLevelField.text);
            OnClose();
            HUDDelegate.Instance.CloseHUD();
            // ResetState runs after the HUD is closed and before LoadScene replaces the current
            // scene.
            SingletonBehavior<LibraryManager>.Instance.ResetState();
            SceneManager.LoadScene("Load");
        }

        void OnClose()
        {
            this.ParentNode.DismissWidgetFromCode();
        }
    }
}
