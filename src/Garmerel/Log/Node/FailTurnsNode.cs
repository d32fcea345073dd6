/*
 * HUD button, shown only in the Level scene, that calls DecrementTurnCount with all of
 * LeftTurnCount (7 when 7 are left) and then closes the HUD.
 */
namespace Garmerel.Log.Node
{
    using UnityEngine.SceneManagement;

    public class FailTurnsNode : HUDNode
    {
        public override void OnClick()
        {
            base.OnClick();
            LevelRoundFlow.Instance.LevelData.DecrementTurnCount(LevelRoundFlow.Instance.LevelData.LeftTurnCount);
            HUDDelegate.Instance.CloseHUD();
        }

        public override bool IsVisible()
        {
            return SceneManager.GetActiveScene().name == "Level";
        }
    }
}
