/// <summary>
/// Feeding and toy reminders of the location: the reminder bubble of the current reminder toy, and
/// a lock that keeps feeding from outside the game off (a tutorial step holds it until a decor is
/// placed).
/// </summary>
public static class FeedingManager
{
    private static bool _isLocked;

    public static void Lock()
    {
        _isLocked = true;
    }

    public static void Unlock()
    {
        _isLocked = false;
    }

    public static bool IsCurrentReminderToy(int decorId)
    {
        return FeedBubbleController.ReminderToy != null && FeedBubbleController.ReminderToy.DecorId == decorId;
    }

    public static void ChangeVisibleOfToyBubble(float alphaValue, float time)
    {
        if (FeedBubbleController.ReminderToy != null)
        {
            FeedBubbleController.ReminderToy.ChangeVisibleOfToyBubble(alphaValue, time);
        }
    }

    /// <summary>
    /// Feeding done outside the game (a watch): the reminder toy's pet takes it, unless feeding is
    /// locked.
    /// </summary>
    public static void FeedingFromOutside()
    {
        if (_isLocked || FeedBubbleController.ReminderToy == null)
        {
            return;
        }

        FeedBubbleController.ReminderToy.InteractWithPet();
    }
}
