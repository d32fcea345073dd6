/*
 * Keeps one progress record per achievement defined in AchievementsLibrary, advances those records
 * from decor placements and quest completions, and reports completed ones to Google Play Games.
 * The constructor seeds blank records. LoadFromSave or LoadFromSync then overwrite matching
 * records by id, complete achievements whose quest is already passed, and retry reports that never
 * succeeded. The progress methods set completed, report through CompleteGoogleAchieve and refresh
 * LocationUI reminders. Earn and StartEffectAfterChange later consume the reward flag and the
 * effect counter. All methods share one list of records, and GetAll hands that list out directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

public class AchievementsData
{
    /// <summary>
    /// One entry per library id, created in the constructor; the load methods replace entries but
    /// never add new ones.
    /// </summary>
    private readonly List<AchievementsSaveData> _achievements = new List<AchievementsSaveData>();
	
    public AchievementsData()
    {
        // An exception here is only logged, so the list keeps whatever entries were added before
        // the failure.
        try
        {
            var achieves = new List<int>(AchievementsLibrary.Instance.itemsDict.Keys);

            foreach (var id in achieves)
            {
                var item = AchievementsLibrary.Instance.GetItem(id);
                AddAchievement(item.id);
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log("exception: " + e);
        }
    }

    public int CountOfCompleted
    {
        get { return _achievements.FindAll(o => o.completed).Count; }
    }
	
    public void LoadFromSave(List<AchievementsSaveData> list)
    {
        foreach (var data in list)
        {
            // Saved ids that have no seeded record are skipped, so records for achievements
            // missing from the library are dropped.
            var index = _achievements.FindIndex(o => o.id == data.id);
            if (index != -1)
            {
                _achievements[index] = data;
            }
        }
        // Completion runs before sending, so achievements finished here are also reported in this
        // pass.
        CompleteAlreadyGotAchievements();
        TrySendAchievementsToServer();
    }
	
    public void LoadFromSync(AchievementsSaveData[] list)
    {
        // A null or empty sync returns early and skips both the completion pass and the resend
        // pass.
        if (list == null || list.Length == 0 )
        {
            return;
        }
		
        foreach (var data in list)
        {
            var index = _achievements.FindIndex(o => o.id == data.id);
            if (index != -1)
            {
                _achievements[index] = data;
            }
        }
        CompleteAlreadyGotAchievements();
        TrySendAchievementsToServer();
    }

    private void CompleteAlreadyGotAchievements()
    {
        var lastQuest = UserData.Instance.quest.GetLastCompleted();
        foreach (var achSave in _achievements)
        {
            var achLib = AchievementsLibrary.Instance.GetItem(achSave.id);
            // Example: the last completed quest is 12 and an incomplete achievement needs quest
            // 10, so 10 <= 12 and it completes now. A completeQuest of 0 means the achievement is
            // not tied to a quest.
            if (!achSave.completed && achLib != null && achLib.value.completeQuest != 0 &&
                achLib.value.completeQuest <= lastQuest)
                AddProgressByQuest(achLib.value.completeQuest, false);
        }
    }

    private void TrySendAchievementsToServer()
    {
        // Retries reports whose earlier attempt failed or never ran, because sendedToServer is set
        // only on a successful callback.
        foreach (var achSave in _achievements)
        {
            if (achSave.completed && !achSave.sendedToServer)
            {
                var ach = AchievementsLibrary.Instance.GetItem(achSave.id);
                if (ach != null)
                    CompleteGoogleAchieve(ach, achSave);
            }
        }
    }

    public List<AchievementsSaveData> GetAll()
    {
        // Returns the live list, so changes a caller makes alter this object's state.
        return _achievements;
    }

    public AchievementsSaveData GetById(int id)
    {
        return _achievements.Find(o => o.id == id);
    }

    private void AddAchievement(int id, int counter = 0, int wasEffect = 0, bool completed = false, bool earned = false)
    {
        _achievements.Add(
            new AchievementsSaveData
            {
                id = id,
                counter = counter,
                needEffectAfterChange = wasEffect,
                completed = completed,
                earned = earned
            });
    }

    public void AddProgressByDecor(int decorId)
    {
        var ach = AchievementsLibrary.Instance.GetItemByDecorId(decorId);
        if (ach == null)
            return;
		
        var achSave = _achievements.Find(o => o.id == ach.id);
        if (achSave != null && !achSave.completed)
        {
            // counter counts every decor placement toward this achievement, whatever the decor
            // type.
            achSave.counter++;
            // Accumulates until StartEffectAfterChange reads it and resets it to 0.
            achSave.needEffectAfterChange++;
            if (ach.value.decor != null)
            {
                int countNeeded = 0;
                foreach (var neededDecor in ach.value.decor)
                {
                    // The target is the sum of all required counts. Example: requirements of 3 and
                    // 2 complete the achievement on the 5th placement.
                    countNeeded += neededDecor.count;
                }
                if (achSave.counter >= countNeeded)
                {
                    achSave.completed = true;
                    CompleteGoogleAchieve(ach, achSave);
                    LocationUI.UpdateReminders();
                    UserData.Instance.Save();
                }
            }
        }
    }

    public void AddProgressByQuest(int questId, bool needSave = true)
    {        
        var ach = AchievementsLibrary.Instance.GetItemByQuestId(questId);
        if (ach == null)
            return;
		
        var achSave = _achievements.Find(o => o.id == ach.id);
        if (achSave != null && !achSave.completed)
        {
            achSave.counter++;
            achSave.needEffectAfterChange++;
            achSave.completed = true;
            CompleteGoogleAchieve(ach, achSave);
            // Callers that batch several completions pass false and save once themselves.
            if (needSave) UserData.Instance.Save();
            LocationUI.UpdateReminders();
        }
    }

    private void CompleteGoogleAchieve(AchievementsLibItem ach, AchievementsSaveData achSave)
    {       
        if (ach == null)
            return;

        UnityEngine.Debug.Log("Google achieve try send");
        if (UnityEngine.Social.localUser.authenticated)
        {
            // Reports 100 percent progress under the id of the achiveId entry whose platform is
            // "and".
            GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress(
                ach.value.achiveId.ToList().Find(o => o.platform.Equals("and")).data,
                100.0,
                (bool success) =>
                { 
                    if (success)
                    {
                        // Only success marks the record as sent. A failed or unauthenticated
                        // attempt leaves it for TrySendAchievementsToServer.
                        achSave.sendedToServer = true;
                    }
                    UnityEngine.Debug.Log("Google achieve report progress: " + success);
                });
        }
        else
        {
            UnityEngine.Debug.LogWarning("Google achieve: user not authenticated");
        }
    }

    public int StartEffectAfterChange(AchievementsSaveData data)
    {
        int count = 0;
        if (data != null)
        {
            // Returns the accumulated count and zeroes it, so each change triggers its effect only
            // once; a null record yields 0.
            count = data.needEffectAfterChange;
            data.needEffectAfterChange = 0;
            UserData.Instance.Save();
        }
        return count;
    }
    
    public void Earn(AchievementsSaveData data)
    {
        // Marks the reward as claimed, then saves, logs and refreshes reminders.
        data.earned = true;
        UserData.Instance.Save();
        LogManager.Instance.Table.AddAchievement(data.id);
        LocationUI.UpdateReminders();
    }

    public void Clear()
    {        
        // Resets progress and reward flags but keeps sendedToServer, and does not save.
        foreach (var achSave in _achievements)
        {
            achSave.completed = false;
            achSave.earned = false;
            achSave.counter = 0;
            achSave.needEffectAfterChange = 0;
        }
    }
}
