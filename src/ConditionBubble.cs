/*
 * Flies a small icon from a field position to the matching goal entry in the level's condition
 * panel, then refreshes that entry when the icon arrives. Create takes a pooled "bubble", picks
 * its sprite from the goal's type, and runs one DOTween sequence: grow, move while shrinking, then
 * fade and go back to the pool. CreateBailer does the same for goal 18, using a copy of a brick's
 * idle view whose Animator it speeds up, and destroys the copy after it fades. Both return early
 * when there is no panel or the goal is already done.
 */
using DG.Tweening;
using QuickPool;
using UnityEngine;

public class ConditionBubble
{
    /// <summary>
    /// A colorId of -1 means no colour filter, so the item is found by condition type alone. Any
    /// other value picks the item for that type and that colour.
    /// </summary>
    public static void Create(Vector3 worldPosition, int conditionType, int colorId = -1)
    {
        if (LevelScreen.conditionPanel == null)
        {
            return;
        }

        var panel = LevelScreen.conditionPanel;

        IConditionItem panelItem = colorId == -1
            ? panel.GetItem(conditionType)
            : panel.GetItemByColorId(conditionType, colorId);

        // Returns early when the goal is already met, so no icon flies to a finished entry.
        if (panelItem == null || panelItem.IsDone)
        {
            return;
        }

        GameObject bubble = PFPoolManager.Instance.Spawn("bubble", false);
        bubble.transform.SetParent(panel.transform, false);
        
        // The sprite name comes from the found item's type. For example, type 10 with colour id 3
        // gives "cond_10_3", and any other type gives just "cond_<type>".
        string spriteName = "cond_" + panelItem.ConditionData.Type;
        if (panelItem.ConditionData.Type == 10)
        {
            spriteName += "_" + panelItem.ConditionData.Color.id;
        }

        bubble.transform.Find("Image").GetComponent<UnityEngine.UI.Image>().sprite = Resources.Load<Sprite>("Pictures/Conditions/" + spriteName);
        bubble.transform.position = worldPosition;
        CanvasGroup canvasGroup = bubble.transform.GetComponent<CanvasGroup>();

        // Both target scales are multiplied by the field scale, so the bubble keeps its size
        // relative to the field.
        Vector3 scaleJump = new Vector3(1.5f,1.5f,1.5f) * BaseFieldView.FieldScaleMultipiller;
        Vector3 scaleGo = new Vector3(0.7f, 0.7f, 0.7f) * BaseFieldView.FieldScaleMultipiller;

        bubble.transform.localScale = Vector3.one * BaseFieldView.FieldScaleMultipiller;
        canvasGroup.alpha = 1f;

        // Timeline: from 0 to 0.2s the bubble grows to 1.5x. From 0.2 to 0.7s it moves to the item
        // and shrinks to 0.7x. At 0.7s the item reloads, and from 0.7 to 1.2s the bubble scales
        // back to 1x while fading to zero.
        Sequence dotSequence = DOTween.Sequence();
        dotSequence.Insert(0, bubble.transform.DOScale(scaleJump, 0.2f));
        dotSequence.Insert(0.2f,
            (bubble.transform.DOMove(panelItem.BubblePosition(), 0.5f)).OnComplete(() =>
                {
                    // Reload runs when the move ends, so the panel changes as the icon reaches it,
                    // before the fade.
                    panelItem.Reload();
                }
            ));
        dotSequence.Insert(0.2f, bubble.transform.DOScale(scaleGo, 0.5f));

        dotSequence.Insert(0.7f, bubble.transform.DOScale(new Vector3(1f, 1f, 1f), 0.5f));
        dotSequence.Insert(0.7f, bubble.transform.GetComponent<CanvasGroup>().DOFade(0f, 0.5f));

        dotSequence.OnComplete(() =>
        {
            // Sends the object back to the pool after the full 1.2s. Scale and alpha are reset
            // near the top of Create on its next use.
            bubble.Despawn();
        });
    }
    
    public static void CreateBailer(BailerBrickViewState bailerView, Vector3 viewFieldPosition)
    {
        if (LevelScreen.conditionPanel == null)
        {
            return;
        }

        // The cast gives null when item 18 is not a PotConditionPanelItem, and the check below
        // treats that like a missing item.
        var panelItem = LevelScreen.conditionPanel.GetItem(18) as PotConditionPanelItem;

        if (panelItem == null || panelItem.IsDone)
        {
            return;
        }

        var bailerAnimation = bailerView.CreateBrickIdleState();
        foreach (var bailerSprite in bailerAnimation.GetComponentsInChildren<SpriteRenderer>())
        {
            // The UI sorting layer draws the copy over the panel.
            bailerSprite.sortingLayerName = "UI";
        }
        bailerAnimation.transform.position = viewFieldPosition;
        bailerAnimation.transform.localScale = new Vector3(50f, 50f, 1f);
        bailerAnimation.transform.SetParent(Object.FindObjectOfType<ConditionPanel>().transform);
        var bailerAnimationController = bailerAnimation.GetComponentInChildren<Animator>();

        // Every duration is divided by this factor while the Animator runs 1.7x faster. For
        // example, the first move takes 1/1.7 ≈ 0.59s and the fade takes 2/1.7 ≈ 1.18s.
        var speedUpCoeff = 1.7f;
        Sequence dotSequence = DOTween.Sequence();
        var fadeDuration = 1f / speedUpCoeff;
        var bailerMoveDuration = 1f / speedUpCoeff;
        var animationSpeed = 1f * speedUpCoeff;
        var arrivalDuration = 2f / speedUpCoeff;
        // The first tween moves to the bailer position and starts the animation. The second tween
        // targets the same position, so it holds the copy there until the panel item reloads.
        dotSequence.Insert(0, bailerAnimation.transform.DOMove(panelItem.BailerPosition(), fadeDuration)
            .OnComplete(() =>
                {
                    bailerAnimationController.speed = animationSpeed;
                    bailerAnimationController.SetBool("IsAnimating", true);
                }
            ));
        dotSequence.Insert(fadeDuration,
            (bailerAnimation.transform.DOMove(panelItem.BailerPosition(), bailerMoveDuration)).OnComplete(() =>
                {
                    panelItem.Reload();
                }
            ));

        dotSequence.Insert(fadeDuration + bailerMoveDuration,
            bailerAnimation.transform.GetComponent<CanvasGroup>().DOFade(0f, arrivalDuration));

        dotSequence.OnComplete(() =>
        {
            // Destroyed rather than despawned, because the copy comes from CreateBrickIdleState
            // and not from the pool.
            Object.Destroy(bailerAnimation);
        });
    }
}
