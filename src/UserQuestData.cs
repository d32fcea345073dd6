/*
 * Tracks quest progress as one marker, the id of the furthest completed quest, with quests
 * arranged in ordered groups from the global quest library. Whether a quest is done, which quest
 * comes next and the list of done quests are all derived by comparing group order first and
 * position within the group second. Completing a quest may pay the group reward, charges the
 * price, moves the marker and records achievement progress, with several helpers going through
 * UserData.Instance.quest.
 */
using System.Collections.Generic;
using UnityEngine;

public class UserQuestData
{
    /// <summary>
    /// Marker of the furthest completed quest, 0 meaning none; TryComplete only moves it forward.
    /// </summary>
    private int _newLastCompletedId;
    /// <summary>
    /// Older marker from save or sync; the progress checks never read it.
    /// </summary>
    private int _lastCompletedId;
    private int _completeCount;
    private int _receivedCount;
    /// <summary>
    /// Pays for replayed quests during the compatibility reset; what is left may be paid out as
    /// paws.
    /// </summary>
    public int FakeMoneyBalance { get; private set; }

    public UserQuestData()
    {
    }

    /// <summary>
    /// The saved new marker goes through TryComplete, so it is taken only when it lies beyond the
    /// current marker.
    /// </summary>
    public void LoadFromSave(int quest, int newQuest, int count, int chestCount)
    {
        _lastCompletedId = quest;

        TryComplete(newQuest);

        _completeCount = count;
        _receivedCount = chestCount;
    }

    /// <summary>
    /// Sync leaves the new marker untouched.
    /// </summary>
    public void LoadFromSync(int quest, int count, int chestCount)
    {
        _lastCompletedId = quest;

        _completeCount = count;
        _receivedCount = chestCount;
    }

    public void LoadFrom(int quest, int newQuest, int count, int chestCount)
    {
        _lastCompletedId = quest;
        
        TryComplete(newQuest);
        _completeCount = count;
        _receivedCount = chestCount;
    }

    /// <summary>
    /// Moves the marker to id and returns true only when IsCompleted says id is not done yet.
    /// </summary>
    private bool TryComplete(int id)
    {
        if (!IsCompleted(id))
        {
            _newLastCompletedId = id;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Id 0 is always done and an id in no group never is. Otherwise the marker's group, or the
    /// group at order 1 while the marker is 0, is compared with the id's group: an earlier id group
    /// means done, a later one not done. In the same group positions decide; with quests [10, 11,
    /// 12] and marker 11, ids 10 and 11 are done and 12 is not.
    /// </summary>
    public bool IsCompleted(int id)
    {
        if (id == 0)
        {
            return true;
        }

        GlobalQuestLibItem newLastCompletedIdOrder = GlobalQuestLibrary.Instance.GetItemByQuest(id);

        if (newLastCompletedIdOrder == null)
        {
            return false;
        }

        GlobalQuestLibItem lastCompleted = _newLastCompletedId == 0 ? GlobalQuestLibrary.Instance.GetByOrder(1) :
            GlobalQuestLibrary.Instance.GetItemByQuest(_newLastCompletedId);
 

        if (lastCompleted.order > newLastCompletedIdOrder.order)
             return true;

        if (lastCompleted.order < newLastCompletedIdOrder.order)
             return false;

        int wantToCheckOrder = newLastCompletedIdOrder.GetQuestOrder(id);
        int lastCompletedOrder = newLastCompletedIdOrder.GetQuestOrder(_newLastCompletedId);

        return lastCompletedOrder >= wantToCheckOrder;
    }

    /// <summary>
    /// The completion counter rises only when the marker moved and needSave is true.
    /// </summary>
    public void Complete(QuestLibItem lib, bool needSave = true)
    {
        if (TryComplete(lib.id))
        {
            if (needSave)
            {
                _completeCount++;
                UserData.Instance.Save();
            }
        }
    }

    public int GetOldLastCompleted()
    {
        return _lastCompletedId;
    }

    public QuestLibItem GetFirstQuest()
    {
        GlobalQuestLibItem globalQuestFirst = GlobalQuestLibrary.Instance.GetByOrder(1);
        QuestLibItem firstQuest=QuestLibrary.Instance.GetItem(globalQuestFirst.quests[0]);

        return firstQuest;
    }

    public QuestLibItem GetLastQuest()
    {
        GlobalQuestLibItem globalQuestLast = GlobalQuestLibrary.Instance.GetLast();
        QuestLibItem lastQuest=QuestLibrary.Instance.GetItem(globalQuestLast.quests[globalQuestLast.quests.Length-1]);

        return lastQuest;
    }

    public int GetLastCompleted()
    {
        return _newLastCompletedId;
    }

    /// <summary>
    /// Reads the marker from UserData.Instance.quest. Returns the first quest when nothing is done,
    /// else the next quest in the marker's group, else the first quest of the next group by order,
    /// else null.
    /// </summary>
    public QuestLibItem GetCurrentQuest()
    {
        GlobalQuestLibItem globalQuest = null;
        QuestLibItem quest = null;
        if (UserData.Instance.quest.GetLastCompleted() == 0)
        {
            return GetFirstQuest();
        }

        globalQuest = GlobalQuestLibrary.Instance.GetItemByQuest(UserData.Instance.quest.GetLastCompleted());
        int orderQuest = globalQuest.GetQuestOrder(UserData.Instance.quest.GetLastCompleted());

        if (orderQuest < globalQuest.quests.Length - 1)
        {
            quest = QuestLibrary.Instance.GetItem(globalQuest.quests[orderQuest + 1]);
        }
        else
        {
            GlobalQuestLibItem nextGloalQuest = GlobalQuestLibrary.Instance.GetByOrder(globalQuest.order + 1);
            if (nextGloalQuest != null)
            {
                quest = QuestLibrary.Instance.GetItem(nextGloalQuest.quests[0]);
            }
        }
        
        return quest;
    }

    /// <summary>
    /// Same stepping from any quest id; null for an id in no group or past the last group.
    /// </summary>
    public QuestLibItem GetNextQuest(int currentQuestId)
    {
        GlobalQuestLibItem currentGlobal = null;
        currentGlobal = GlobalQuestLibrary.Instance.GetItemByQuest(currentQuestId);

        if (currentGlobal == null)
        {
            return null;
        }
        
        int orderQuest = currentGlobal.GetQuestOrder(currentQuestId);

        if (orderQuest < currentGlobal.quests.Length - 1)
        {
            return QuestLibrary.Instance.GetItem(currentGlobal.quests[orderQuest + 1]);
        }

        GlobalQuestLibItem nextGloalQuest = GlobalQuestLibrary.Instance.GetByOrder(currentGlobal.order + 1);
        
        if (nextGloalQuest != null)
        {
            return QuestLibrary.Instance.GetItem(nextGloalQuest.quests[0]);
        }

        return null;
    }

    public bool OldLastCompletedQuestExist
    {
        get
        {
            return _lastCompletedId != 0;
        }
    }
    /// <summary>
    /// A target of 0 means the current marker. Groups are walked in stored order: negative orders
    /// are skipped, the walk stops at the first group ordered after the target's, which relies on
    /// rising stored order, earlier groups add all quests and the target's group adds quests up to
    /// the target's position.
    /// </summary>
    public List<int> GetAllCompleted(int targetQuestID = 0)
    {
        if (targetQuestID == 0)
        {
            targetQuestID = _newLastCompletedId;
        }
        List<int> completedQuests = new List<int>();

        GlobalQuestLibItem lastCompleted = targetQuestID == 0 ? GlobalQuestLibrary.Instance.GetByOrder(1) :
            GlobalQuestLibrary.Instance.GetItemByQuest(targetQuestID);
        
        foreach (GlobalQuestLibItem global in GlobalQuestLibrary.Instance.Items)
        {
            if (global.order < 0)
                continue;

            if (lastCompleted.order < global.order)
                break;

            if (lastCompleted.order > global.order)
            {
                foreach (int localQuestCompeleted in global.quests)
                    completedQuests.Add(localQuestCompeleted);
            }
                
            if (lastCompleted.order == global.order)
            {
                int lastCompletedOrder = global.GetQuestOrder(targetQuestID);

                foreach (var localQuest in global.quests)
                {
                    int localQuestOrder = global.GetQuestOrder(localQuest);

                    if (lastCompletedOrder >= localQuestOrder)
                    {
                        completedQuests.Add(localQuest);
                    }
                }
            }
        }

        return completedQuests;
    }

    public int CompleteCount
    {
        get
        {
            return _completeCount;
        }
    }

    public int GetReceivedChestCount()
    {
        return _receivedCount;
    }

    /// <summary>
    /// Each CompleteQuest moves the marker, so the current quest is fetched again on every pass and
    /// the loop ends when none is left.
    /// </summary>
    public void CompleteQuestsByMoney()
    {
        if(GetCurrentQuest() == null)
        {
            return;
        }
        while (UserData.Instance.money.TestCovers(GetCurrentQuest().Price))
        {
            CompleteQuest(GetCurrentQuest());
            if (GetCurrentQuest() == null)
            {
                break;
            }
        }
        
        UserData.Instance.NeedToShowQuest(false, false);
    }

    /// <summary>
    /// Reset quests after migration on new storage
    /// </summary>
    public void ResetQuestsForCompatibility()
    {
        // Level, marker and paw count are captured first so the log below can show the values from
        // before conversion.
        bool IsFirstTime = UserData.Instance.CheckForCompatibility();
        int level = UserData.Instance.levelProgress.GetCurrentLevelOrder();
        int oldLastCompleted = _newLastCompletedId;

        int pawCount = UserData.Instance.money.GetCount(CurrencyHelper.Currency.paw);
        FakeMoneyBalance = UserData.Instance.levelProgress.GetCurrentLevelOrder() - 1; //levels 2+ are 'free' quests
        // Zeroing paws and progress makes the replay start at the first quest; level order 4 gives
        // a balance of 3, which buys three quests priced 1 each.
        UserData.Instance.money.SetValue(CurrencyHelper.Currency.paw, 0);
        _completeCount = 0;
        _newLastCompletedId = 0;

        CompleteQuestsByFakeMoney(needAddMoney: false);
        // Leftover balance becomes paws only when CheckForCompatibility returned false.
        if (!IsFirstTime && FakeMoneyBalance > 0)
        {
            UserData.Instance.money.AddCount(CurrencyHelper.Currency.paw, FakeMoneyBalance);
        }

        if (oldLastCompleted != _newLastCompletedId)
        {
            Debug.LogErrorFormat("Quests break: Conversion was made, prev values [level:{0}, questID:{1}, paws:{2}], " +
             "current values [level:{3}, questID:{4}, paws:{5}]", 
                                  level, oldLastCompleted, pawCount,
                                  level, _newLastCompletedId, UserData.Instance.money.GetCount(CurrencyHelper.Currency.paw));
        }
    }

    /// <summary>
    /// Pays from FakeMoneyBalance instead of the wallet and completes without charging, saving or
    /// raising the completion counter.
    /// </summary>
    private void CompleteQuestsByFakeMoney(bool needAddMoney = false)
    {
        if (GetCurrentQuest() == null)
        {
            return;
        }

        while(FakeMoneyBalance >= GetCurrentQuest().Price.Count)
        {
            FakeMoneyBalance-= GetCurrentQuest().Price.Count;
            CompleteQuest(GetCurrentQuest(), needAddMoney: needAddMoney, compensationModeDrop: false, needSubtractMoney: false, needSave: false);
            if (GetCurrentQuest() == null)
            {
                break;
            }
        }

        UserData.Instance.NeedToShowQuest(false, false);
    }

    public void Clear(bool clearNewCompletedId = true)
    {
        _lastCompletedId = 0;
        if(clearNewCompletedId)
            _newLastCompletedId = 0;
        _receivedCount = 0;
        _completeCount = 0;
    }

    /// <summary>
    /// Moving back sets the marker directly and the counter to id + 1. Moving forward completes
    /// current quests with rewards until the marker reaches id, and whileCount ends the loop after
    /// id + 1 passes.
    /// </summary>
    public void SetDebugLastCompleteQuest(int id)
    {
        int whileCount = 0;
        if (_newLastCompletedId > id)
        {
            _newLastCompletedId = id;
            _completeCount = _newLastCompletedId + 1;
        }
        else
        {
            while (_newLastCompletedId < id)
            {
                whileCount++;
               QuestLibItem quest = UserData.Instance.quest.GetCurrentQuest();
                if (quest != null)
                {
                    CompleteQuest(quest, needAddMoney: true, compensationModeDrop: false, needSubtractMoney: false, needSave: true);
                }
                if(whileCount > id)
                {
                    break;
                }
            }
        }

        UserData.Instance.Save();
    }

    /// <summary>
    /// Rewards are paid only with needAddMoney when the quest is last in its group; compensation
    /// mode adds the key amount to autoQuestCrystalCompensation instead of paying crystals and
    /// keys. The price is charged when needSubtractMoney is set, then the marker moves and
    /// achievement progress is recorded.
    /// </summary>
    public static void CompleteQuest(QuestLibItem questLib, bool needAddMoney = true, bool compensationModeDrop = false, bool needSubtractMoney = true, bool needSave = true)
    {
        GlobalQuestLibItem globalQuest = GlobalQuestLibrary.Instance.GetItemByQuest(questLib.id);
        List<int> allQuests = new List<int>(globalQuest.quests);

        if (needAddMoney && allQuests.Count > 0 && allQuests.IndexOf(questLib.id) == allQuests.Count - 1)
        {
            if (compensationModeDrop)
            {
                UserData.Instance.autoQuestCrystalCompensation += globalQuest.Drop.currency.key;
            }
            else
            {
                UserData.Instance.money.AddCount(CurrencyHelper.Currency.crystal, globalQuest.Drop.currency.crystal, needSave: needSave);
                UserData.Instance.money.AddCount(CurrencyHelper.Currency.key, globalQuest.Drop.currency.key, needSave: needSave);
            }
        }

        if (needSubtractMoney)
        {
            UserData.Instance.money.SubtractMoney(questLib.Price.GetCurrency(), questLib.Price.Count, needSave);
        }

        UserData.Instance.quest.Complete(questLib, needSave);
        UserData.Instance.achievements.AddProgressByQuest(questLib.id, needSave);
    }

    /// <summary>
    /// True when the marker equals the last quest of the last group.
    /// </summary>
    public bool IsAllQuestsComplete()
    {
        return GetLastQuest().id == GetLastCompleted();
    }
}
