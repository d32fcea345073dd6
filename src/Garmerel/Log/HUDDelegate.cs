using UnityEngine;
using UnityEngine.UI;

namespace Garmerel.Log
{
    /// <summary>
    /// Debug HUD shown to admins: a button that opens the menu of HUDNodes. Its GameObject lies
    /// inactive in the Load scene until LoadScene activates it, so Instance is found among inactive
    /// objects too.
    /// </summary>
    public class HUDDelegate : MonoBehaviour
    {
        [SerializeField] private Button _openButton;
        [SerializeField] private GameObject _menu;

        private static HUDDelegate _instance;

        public static HUDDelegate Instance
        {
            get
            {
                if (_instance == null)
                {
                    foreach (Object found in Resources.FindObjectsOfTypeAll(typeof(HUDDelegate)))
                    {
                        _instance = found as HUDDelegate;
                        if (_instance != null)
                            break;
                    }
                }
                return _instance;
            }
        }

        private void Awake()
        {
            _instance = this;
            if (_openButton != null)
                _openButton.onClick.AddListener(OpenHUD);
            if (_menu != null)
                _menu.SetActive(false);
        }

        /// <summary>
        /// Shows the menu with the nodes that apply to the current scene.
        /// </summary>
        public void OpenHUD()
        {
            if (_menu == null)
                return;

            _menu.SetActive(true);
            foreach (HUDNode node in _menu.GetComponentsInChildren<HUDNode>(true))
            {
                node.gameObject.SetActive(node.IsVisible());
            }
        }

        /// <summary>
        /// Hides the menu. Widgets opened from it stay until their own buttons dismiss them.
        /// </summary>
        public void CloseHUD()
        {
            if (_menu != null)
                _menu.SetActive(false);
        }
    }
}
