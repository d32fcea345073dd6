using UnityEngine;

/// <summary>
/// Animation-event receiver on the flower pot's animator object. The pot row registers itself as
/// the listener; the end of the "pack" clip calls OnPackAnimationComplete, which is passed on so
/// an unfinished pot starts over with the new colour.
/// </summary>
public class FlowerEvents : MonoBehaviour
{
    public PotConditionPanelItem listener;

    /// <summary>
    /// Called by an animation event, by name.
    /// </summary>
    public void OnPackAnimationComplete()
    {
        if (listener != null)
        {
            listener.OnPackAnimationComplete();
        }
    }
}
