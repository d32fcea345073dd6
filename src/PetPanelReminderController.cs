/// <summary>
/// The reminder condition holds while UserData reports a pet skin that is not applied.
/// </summary>
public class PetPanelReminderController : ReminderControllerBase
{
    protected override bool CheckCondition()
    {
        return UserData.Instance.petSkin.IsNotAppliedExist();
    }
}
