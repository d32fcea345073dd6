/*
 * Keeps the pending scheduled notifications and logs those whose time has passed. Entries added
 * through AddNotification also go into a buffer that shields them from pruning until
 * ClearNotificationsBuffer runs.
 */
using System.Collections.Generic;
using ZalmeNex;

public class NotificationAllData
{
    private readonly List<NotificationSaveData> _notificationsBuffer = new List<NotificationSaveData>();
    private readonly List<NotificationSaveData> _notifications = new List<NotificationSaveData>();


    #region Save

    public NotificationAllData()
    {
    }

    /// <summary>
    /// Appends to what is already held; call Clear first to replace.
    /// </summary>
    public void LoadFromSave(List<NotificationSaveData> list)
    {
        foreach (var c in list)
        {
            _notifications.Add(c);
        }
    }

    public List<NotificationSaveData> GetAll()
    {
        return _notifications;
    }
    
    #endregion

    public void AddNotification(int id, int subId, long time)
    {
        _notificationsBuffer.Add(new NotificationSaveData
        {
            id = id,
            subId = subId,
            time = time
        });

        // Future entries not in the buffer are dropped, entries due by now are logged as sent and
        // removed, and the new entry is added only afterwards, so this call never prunes or logs
        // it.
        TryDeleteAllNotificationAfterPresentTime();
        TryAddLog();
        _notifications.Add(_notificationsBuffer[_notificationsBuffer.Count-1]);
        UserData.Instance.Save();
    }

    private void TryDeleteAllNotificationAfterPresentTime()
    {
        var allFind = _notifications.FindAll(o => o.time > PFExtension.GetTimestamp());
        for (int i = 0; i < allFind.Count; i++)
        {
            if (_notificationsBuffer.Find(o => o == allFind[i]) == null)
            {
                _notifications.Remove(allFind[i]);
            }
        }
    }

    private void TryAddLog()
    {
        var allFind = _notifications.FindAll(o => o.time <= PFExtension.GetTimestamp());
        for (int i = 0; i < allFind.Count; i++)
        {
            LogManager.Instance.Table.AddNotification(allFind[i].id, allFind[i].subId, "send");
            _notifications.Remove(allFind[i]);
        }
    }

    public void ClearNotificationsBuffer()
    {
        _notificationsBuffer.Clear();
    }

    public void Clear()
    {
        _notifications.Clear();
    }
}
