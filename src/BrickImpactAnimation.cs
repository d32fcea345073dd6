/*
 * Wobbles a brick view after hits by feeding impulses to an ImpactProcessor and copying its offset
 * to the brick on each Update. Once the motion has died down, it snaps the brick back to rest and
 * notifies it.
 */
using UnityEngine;

public class BrickImpactAnimation : BaseBrickAnimation
{
    private const float MIN_VELOCITY = 0.5f;
    private const float RUBBER_STRENGTH = 0.016f;
    private const float DUMPING = 0.985f;
    public ImpactProcessor processor;

    private BrickView _brick;

    public BrickImpactAnimation()
    {
        processor = new ImpactProcessor(RUBBER_STRENGTH, DUMPING, MIN_VELOCITY);
    }

    public void Init(BrickView brick)
    {
        _brick = brick;
    }

    public void OnImpact(Vector2 impact)
    {
        processor.OnImpact(impact);
    }

    public override void Update(int timePassed)
    {
        processor.Update(timePassed);
        _brick.UpdateBrickPosition(processor.offset.x, processor.offset.y);

        if (IsComplete())
        {
            ForceComplete();
        }
    }

    public override bool IsComplete()
    {
        // The brick counts as settled only when its speed is under 0.5 and its displacement is
        // under 0.6 units.
        return processor.velocity.magnitude < MIN_VELOCITY && processor.offset.magnitude < 0.6f;
    }

    public override void ForceComplete()
    {
        processor.Stop();
        _brick.UpdateBrickPosition(0f, 0f);
        _brick.OnBrickAnimationComplete();
    }
}
