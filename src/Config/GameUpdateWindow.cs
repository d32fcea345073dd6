/*
 * Fills a game-update prompt with texts from the LocaleLibrary passed as the first option, and
 * makes its update button open a store page. Loading the window also records the app's current
 * version as a single dotted string in SettingsManager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Config
{
    public class GameUpdateWindow : WindowController
    {
        [SerializeField] private TMPro.TMP_Text _title;
        [SerializeField] private Button _updateBtn;
        [SerializeField] private Text _bubbleTitle;
        [SerializeField] private Text _bubbleText;

        public override void Load(object[] options)
        {
            base.Load();
            // The caller must pass a LocaleLibrary as options[0]; the cast throws for any other
            // type.
            LocaleLibrary locale = (LocaleLibrary) options[0];
            _title.text = locale.windows.gameUpdate.title;
            _updateBtn.GetComponentInChildren<Text>().text = locale.windows.gameUpdate.updateBtn;
            _bubbleTitle.text = locale.windows.gameUpdate.bubbleTitle;
            _bubbleText.text = locale.windows.gameUpdate.bubbleText;


            // The listener is added on every Load, and each click opens the fixed store URL
            // through Application.OpenURL.
            _updateBtn.onClick.AddListener(() => { Application.OpenURL("market://details?id=com.garmerel.pets"); });
            // Joins bundle version and version code with a dot, e.g. bundle "1.4" and code 27 give
            // "1.4.27", which is then stored as the app version.
            string str = Garmerel.Native.Crossplatform.DeviceInfo.BundleVersion + "." +
                         Garmerel.Native.Crossplatform.DeviceInfo.VersionCode;
            SettingsManager.SetAppVersion(str);
        }
    }
}
