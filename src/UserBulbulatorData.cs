/*
 * Tracks the invite window: whether it was shown, the invite count, the finished flag and the
 * invited user ids seen so far. Settings give the first trigger level and the interval, and the
 * last finished level comes from the current level order. CreateSave, LoadBulbulatorData and
 * LoadFromSync move the state in and out.
 */
using System.Collections.Generic;
using System.Linq;

public class UserBulbulatorData
{
    private int _interval;
    private int _lvlCount;
    
    private List<string> _allInvitedUsers;
    
    public UserBulbulatorData()
    {
        _interval = SettingsLibrary.Instance.client.bulbWindowUp_LvlInterval;
        _lvlCount = SettingsLibrary.Instance.client.bulbFirstWindowUp_LvlCount;

        _allInvitedUsers = new List<string>();
    }
    
    public bool WasShown { get; set; }
    public bool LevelWasPlayed { get; set; }
    public int InviteCount { get; set; }
    public bool referralDrop { get; set; }
    
    /// <summary>
    /// At current level order 6 this is 5.
    /// </summary>
    public int LastLevelFinishedOrder => UserData.Instance.levelProgress.GetCurrentLevelOrder() - 1;

    public bool CheckNeedShowBulbulatorWindow()
    {
        // True on the first trigger level and every _interval levels after it. With _lvlCount 5
        // and _interval 3 that is 5, 8, 11. Levels below the first trigger level never match. An
        // _interval of 0 throws from the first trigger level on.
        return LastLevelFinishedOrder >= _lvlCount && (LastLevelFinishedOrder - _lvlCount) % _interval == 0;
    }

    public void LoadBulbulatorData(BulbulatorSaveData save)
    {
        referralDrop = save._isFinished;
        InviteCount = save._inviteCount;
        WasShown = save._wasShowed;
        
        // A save without a list keeps the one already held.
        if(save._allInvitedUsers!=null)
            _allInvitedUsers = save._allInvitedUsers.ToList();
    }

    public BulbulatorSaveData CreateSave()
    {
        return new BulbulatorSaveData
        {
            _inviteCount = InviteCount,
            _isFinished = referralDrop,
            _wasShowed = WasShown,
            _allInvitedUsers = _allInvitedUsers.ToArray()
        };
    }

    /// <summary>
    /// Sync leaves the shown flag and the invited list untouched.
    /// </summary>
    public void LoadFromSync(int inviteCount, bool isFinished)
    {
        InviteCount = inviteCount;
        referralDrop = isFinished;
    }

    public List<string> GetFilteredUsers(string[] invitesUsers)
    {
        // Ids not seen before are returned and remembered, so a repeat call with the same ids
        // returns an empty list; Except also drops repeats within the input.
        var currentInvitedUsers = invitesUsers.Except(_allInvitedUsers).ToList();
        _allInvitedUsers.AddRange(currentInvitedUsers);

        return currentInvitedUsers;
    }
}
