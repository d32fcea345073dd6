/*
 * HUD button that makes the current level fail by timer bomb and then closes the HUD. It shows
 * only in the Level scene, and only when the level's LibItem has a special generator with id 1.
 */
namespace Garmerel.Log.Node
{
    using UnityEngine.SceneManagement;

    public class FailBombNode : HUDNode
    {
        public override void OnClick()
        {
            base.OnClick();
            // The boost amount is the negated bomb timer count, so a count of 5 is passed as -5.
            LevelRoundFlow.Instance.LevelData.ContinuePlayWithBoost(-LevelRoundFlow.Instance.LevelData.field.timerBombManager.TimerCount, SpecialObjectiveType.TIMER_BOMB);
            LevelRoundFlow.Instance.LevelData.SetFailedRestrictionType(SpecialGenerator.PlayRestrictionType.FailedByTimerBomb);
            HUDDelegate.Instance.CloseHUD();
        }

        public override bool IsVisible()
        {
            return SceneManager.GetActiveScene().name == "Level" && LevelRoundFlow.Instance.LevelData.LibItem.GetSpecialGeneratorById(0x1) != null;
        }
    }
}
