/// <summary>
/// The filler notifications, by their NotificationLibrary entry id.
/// </summary>
public enum NotificationType
{
    HISTORY = NotificationLibrary.HISTORY,
    JOKES = NotificationLibrary.JOKE,
    DECOY = NotificationLibrary.DECOY
}
