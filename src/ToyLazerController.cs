/*
 * Adds the laser and dot objects under the model to the toy animation, showing them while it plays
 * and hiding them when it ends; both children must exist, since the lookups are not null-checked.
 */
using UnityEngine;

public class ToyLazerController : ToyController
{
    public override void EndAnimation()
    {
        base.EndAnimation();

        GameObject lazer = transform.Find("decor").Find("fbx").Find("lazer").gameObject;
        lazer.SetActive(false);

        GameObject dot = transform.Find("decor").Find("fbx").Find("dot").gameObject;
        dot.SetActive(false);
    }

    protected override void PlayAnimation()
    {
        base.PlayAnimation();
        GameObject lazer = transform.Find("decor").Find("fbx").Find("lazer").gameObject;
        lazer.SetActive(true);

        GameObject dot = transform.Find("decor").Find("fbx").Find("dot").gameObject;
        dot.SetActive(true);
    }
}
