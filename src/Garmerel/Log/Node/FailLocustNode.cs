/*
 * HUD button that marks the current level as failed by locust and then closes the HUD. It shows
 * only in the Level scene, and only when the level's LibItem has a special generator with id 6.
 */
namespace Garmerel.Log.Node
{
    using UnityEngine.SceneManagement;

    public class FailLocustNode : HUDNode
    {
        public override void OnClick()
        {
            base.OnClick();
            LevelRoundFlow.Instance.LevelData.SetFailedRestrictionType(SpecialGenerator.PlayRestrictionType.FailedByLocust);
            HUDDelegate.Instance.CloseHUD();
        }

        public override bool IsVisible()
        {
            return SceneManager.GetActiveScene().name == "Level" && LevelRoundFlow.Instance.LevelData.LibItem.GetSpecialGeneratorById(0x6) != null;
        }
    }
}
