/*
 * Switches feedback on or off and fires a single feedback impulse.
 */
using UnityEngine;

public interface IFeedbacker
{
    void FeedbackOn();
    void FeedbackOff();
    void FeedbackImpulse();
}
