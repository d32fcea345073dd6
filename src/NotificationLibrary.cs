/*
 * Notification entries hold an interval and text content, and Init leaves them as loaded.
 * NotificationLibrary returns entries by id, and its constants give named integer values for
 * notification kinds.
 */
using System;

[Serializable]
public class NotificationLibItem : BaseLibItem
{
    public int interval;
    public Content[] text;

    public override void Init()
    {
    }
}

[Serializable]
public class NotificationLibrary : BaseLibrary
{
    public const int LIFE_RESPAWN     = 1;
    public const int LIVES_RESPAWN    = 2;
    public const int HISTORY          = 3;
    public const int JOKE             = 4;
    public const int DECOY            = 5;
    public const int HUNGRY_CAT       = 6;
    public const int DECOR_IS_RIPE    = 7;
    public const int HUNGRY_DOG       = 8;
    public const int HUNGRY_RABBIT    = 9;
    public const int DAILY_BONUS      = 12;

	public static readonly NotificationLibrary Instance = new NotificationLibrary();

    public NotificationLibItem GetItem(int id)
    {
        return (NotificationLibItem)GetBaseItem(id);
    }
}
