namespace Garmerel.Log.Node
{
    using UnityEngine;

    /// <summary>
    /// Deletes the local save and quits. clearingInProgress tells the quit handlers not to write
    /// the save back.
    /// </summary>
    public class ClearDataNode : HUDNode
    {
        public static bool clearingInProgress;

        public override void OnClick()
        {
            base.OnClick();
            clearingInProgress = true;
            // The key UserData.Save writes the save under.
            PlayerPrefs.DeleteKey($"{SettingsManager.GetPlatform()}_{SettingsManager.GetId()}");
            PlayerPrefs.Save();
            HUDDelegate.Instance.CloseHUD();
            Application.Quit();
        }
    }
}
