/*
 * Debug HUD widget whose three style buttons restyle the player's decor. Each decor item whose
 * library entry has decorSelect set is redrawn in the chosen style and stored with that style,
 * then the decor data is saved and the widget and HUD close. The cancel button only dismisses the
 * widget.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garmerel.Log.Widget
{
    public class SetDecorStyleWidget : HUDWidget
    {
        [SerializeField] private Button _defaultStyle;
        [SerializeField] private Button _frenchStyle;
        [SerializeField] private Button _japaneseStyle;
        [SerializeField] private Button _cancelButton;

        public override void Draw()
        {
        }

        public override void Initialize()
        {
            _cancelButton.onClick.AddListener(OnClose);
            _defaultStyle.onClick.AddListener(SetDefaultStyle);
            _frenchStyle.onClick.AddListener(SetFrenchStyle);
            _japaneseStyle.onClick.AddListener(SetJapaneseStyle);
        }

        /// <summary>
        /// The three handlers map to style ids 1, 2 and 3, and SetDecorStyle passes that id both to
        /// the scene and to the saved decor record.
        /// </summary>
        private void SetDefaultStyle()
        {
            SetDecorStyle(1);
        }

        private void SetFrenchStyle()
        {
            SetDecorStyle(2);
        }

        private void SetJapaneseStyle()
        {
            SetDecorStyle(3);
        }

        private void SetDecorStyle(int decorStyleId)
        {
            try
            {
                var decors = UserData.Instance.decor.GetDecorList();
                foreach (var decor in decors)
                {
                    // The as cast yields null when the base item is not a DecorLibItem. Reading
                    // decorSelect then throws into the catch, which ends the loop before Save
                    // runs.
                    var decorLibItem = DecorLibrary.Instance.GetBaseItem(decor.decorId) as DecorLibItem;
                    if (decorLibItem.decorSelect)
                    {
                        LocationScene.Instance.ShowDecor(decorLibItem.id, false, null, 0f, true, decorStyleId, 0f);
                        // Stores the item with a one-entry dictionary mapping the style id to 0,
                        // for example {3: 0} for the third button.
                        UserData.Instance.decor.Add(decorLibItem.id, new System.Collections.Generic.Dictionary<int, int>() { { decorStyleId, 0 } });
                    }
                }

                UserData.Instance.decor.Save();

                OnClose();
                HUDDelegate.Instance.CloseHUD();
            }
            catch
            {
                Debug.LogError("Шеф, все пропало! Шеф!!!");
            }
        }

        void OnClose()
        {
            this.ParentNode.DismissWidgetFromCode();
        }

        public override void OnDismiss()
        {
            base.OnDismiss();
            _cancelButton.onClick.RemoveAllListeners();
            _defaultStyle.onClick.RemoveAllListeners();
            _frenchStyle.onClick.RemoveAllListeners();
            _japaneseStyle.onClick.RemoveAllListeners();
        }
    }
}
