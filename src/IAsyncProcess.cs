using System;

/// <summary>
/// A step of ConditionalProcess. Execute starts it and returns true when it finished at once
/// (then, with skipCallbackIfInstant, the callback is not called). Otherwise the callback is
/// called with callbackParams when the step is done. syncMode runs the callback without going
/// through the AsyncCallManager queue, and syncChildren passes that down to nested steps.
/// </summary>
public interface IAsyncProcess
{
    bool Execute(Action<object[]> callback = null, bool skipCallbackIfInstant = false, bool syncMode = false, bool syncChildren = false, params object[] callbackParams);

    /// <summary>
    /// Drops the pending callback; a step that already runs is stopped if it can be.
    /// </summary>
    void Kill();

    /// <summary>
    /// From 0 to 1.
    /// </summary>
    float GetProgress();
}
