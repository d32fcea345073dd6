/*
 * Debug HUD widget that sets the last completed quest from a typed number, then dismisses itself,
 * loads the location of the resulting current quest and closes the HUD. Listeners are added in
 * Initialize and removed in OnDismiss.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garmerel.Log.Widget
{
    public class LastCompleteQuestWidget : HUDWidget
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
                UserData.Instance.quest.SetDebugLastCompleteQuest(int.Parse(_inputLevelField.text));
                OnClose();
                // The location is looked up after SetDebugLastCompleteQuest, so it belongs to the
                // quest that is current after the change. Any exception, including a parse
                // failure, goes to the catch and skips CloseHUD.
                SceneLoader.LoadLocationByID(UserData.Instance.quest.GetCurrentQuest().GlobalQuest.locationId, null);
                HUDDelegate.Instance.CloseHUD();
            }
            catch
            {
                Debug.LogError("HUDDebug LastCompleteQuest: не верный формат!");
            }
        }

        void OnClose()
        {
            this.ParentNode.DismissWidgetFromCode();
        }
    }
}
