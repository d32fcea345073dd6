/// <summary>
/// Signals a reminder whenever some achievement is completed but not yet earned.
/// </summary>
public class AchieveReminderController : ReminderControllerBase
{
    protected override bool CheckCondition()
    {
        var achieves = UserData.Instance.achievements.GetAll();
        return achieves.Exists(o=>o.completed && !o.earned);
    }
}
