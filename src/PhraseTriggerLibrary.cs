using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Триггер, при котором какой-то питомец должен произнести какую-та реплику
/// </summary>
[Serializable]
public class PhraseTriggerLibItem : BaseLibItem
{
    /// <summary>
    /// Время после последнего запуска игры
    /// </summary>
    public int retention;

    /// <summary>
    /// Количество успешных уровней
    /// </summary>
    public int countLevelsAtTime;

    /// <summary>
    /// Количество проигранных уровней
    /// </summary>
    public int looseLevelsAtTime;

    /// <summary>
    /// Завершен ли предыдущий уровень
    /// </summary>
    public bool levelComplete;

    /// <summary>
    /// Был ли предыдущий уровень проигран
    /// </summary>
    public bool levelFail;

    /// <summary>
    /// Была ли сделана покупка в декоре
    /// </summary>
    public bool decorBuy;

    /// <summary>
    /// Id декора, при покупке которого произошел триггер
    /// </summary>
    public int decorIdBuy;

    /// <summary>
    /// Id анимации, при покупке которой произошел триггер
    /// </summary>
    public int animationIdBuy;

    /// <summary>
    /// Была ли совершена покупка
    /// </summary>
    public bool payment;

    /// <summary>
    /// Сработал ли клик по питомцу
    /// </summary>
    public bool tapPet;

    /// <summary>
    /// Клик по декору
    /// </summary>
    public int tapDecor;

    /// <summary>
    /// Клик по карте
    /// </summary>
    public bool tapMap;

    /// <summary>
    /// Было ли попадание в декор
    /// </summary>
    public int inDecorRadius;

    /// <summary>
    /// Был ли выполнен квест
    /// </summary>
    public int[] completedQuestId;

    /// <summary>
    /// Локация
    /// </summary>
    public int location;

    /// <summary>
    /// Если игрок долго не делает ничего
    /// </summary>
    public bool idle;

    public override void Init()
    {

    }
}

/// <summary>
/// Each lookup returns the first matching trigger in list order. It returns null when none matches
/// or the library holds no triggers.
/// </summary>
[Serializable]
public class PhraseTriggerLibrary : BaseLibrary
{
    public static readonly PhraseTriggerLibrary Instance = new PhraseTriggerLibrary();

    public PhraseTriggerLibrary()
    {
    }

    public PhraseTriggerLibItem GetItem(int id)
    {
        return (PhraseTriggerLibItem)GetBaseItem(id);
    }

    /// <summary>
    /// Once filled, this cache keeps the items taken at that time. It is refilled while it is empty
    /// and after the library is cleared.
    /// </summary>
    List<PhraseTriggerLibItem> _triggers;

    public override void Clear()
    {
        base.Clear();
        _triggers = null;
    }

    /// <summary>
    /// Проверить список триггеров на null и подгрузить данные
    /// </summary>
    bool IsTriggersExist
    {
        get
        {
            // Fetching again while the list is empty stops an early call, made before the library
            // loads, from caching an empty list for good.
            if (_triggers == null || _triggers.Count == 0)
            {
                _triggers = GetItems<PhraseTriggerLibItem>();
            }

            return _triggers != null && _triggers.Count != 0;
        }
    }

    /// <summary>
    /// Ищет триггер уровня с наибольшим количеством пройденных уровней, не превышающим указанное
    /// </summary>
    /// <param name="completedLevels">Кол-во пройденных уровней</param>
    public PhraseTriggerLibItem FindItemByCompletedLevelCount(int completedLevels)
    {
        if (!IsTriggersExist)
        {
            return null;
        }

        // A zero count marks a trigger that is not based on completed levels, so it is excluded.
        // With triggers at 5, 10 and 20 and 12 completed levels, the trigger at 10 is chosen.
        var triggers = _triggers.FindAll(t=>
            t.countLevelsAtTime <= completedLevels && t.countLevelsAtTime > 0);

        if (triggers.Count == 0)
        {
            return null;
        }

        int levelsCount = triggers.Max(t => t.countLevelsAtTime);
        // When several triggers share the highest count, the first one in the list wins.
        var trigger = triggers.Find(t => t.countLevelsAtTime == levelsCount);

        return trigger;
    }

    /// <summary>
    /// Ищет триггер события, произошедшего при успешном прохождении уровня
    /// </summary>
    public PhraseTriggerLibItem FindItemForLevelCompleteEvent()
    {
        if (!IsTriggersExist)
        {
            return null;
        }

        var trigger = _triggers.Find(t =>
            t.levelComplete);

        return trigger;
    }

    /// <summary>
    /// Ищет триггер уровня с наибольшим количеством проигранных уровней, не превышающим указанное
    /// </summary>
    /// <param name="failedLevels">Кол-во проигранных уровней</param>
    public PhraseTriggerLibItem FindItemByFailedLevelCount(int failedLevels)
    {
        if (!IsTriggersExist)
        {
            return null;
        }

        // Works the same way as the completed count. With triggers at 1, 2 and 5 and 3 failed
        // levels, the trigger at 2 is chosen.
        var triggers = _triggers.FindAll(t =>
            t.looseLevelsAtTime <= failedLevels && t.looseLevelsAtTime > 0);

        if (triggers.Count == 0)
        {
            return null;
        }

        int levelsCount = triggers.Max(t => t.looseLevelsAtTime);
        var trigger = triggers.Find(t => t.looseLevelsAtTime == levelsCount);

        return trigger;
    }

    /// <summary>
    /// Ищет триггер события, произошедшего при неудачном прохождении уровня
    /// </summary>
    public PhraseTriggerLibItem FindItemForLevelFailedEvent()
    {
        if (!IsTriggersExist)
        {
            return null;
        }

        var trigger = _triggers.Find(t =>
            t.levelFail);

        return trigger;
    }

    /// <summary>
    /// Ищет триггер события, произошедшего при покупке
    /// </summary>
    public PhraseTriggerLibItem FindItemForPurchaseDoneEvent()
    {
        if (!IsTriggersExist)
        {
            return null;
        }

        var trigger = _triggers.Find(t =>
            t.payment);

        return trigger;
    }

    /// <summary>
    /// Ищет триггер события, произошедшего при тапе по питомцу
    /// </summary>
    public PhraseTriggerLibItem FindItemForPetTapEvent()
    {
        if (!IsTriggersExist)
        {
            return null;
        }

        // This trigger is bound to a location, so LocationScene.Instance must exist when it is
        // called.
        var trigger = _triggers.Find(t =>
            t.tapPet && t.location == LocationScene.Instance.LocationId);

        return trigger;
    }

    /// <summary>
    /// Ищет триггер события, произошедшего в случае простоя
    /// </summary>
    public PhraseTriggerLibItem FindItemForIdleEvent()
    {
        if (!IsTriggersExist)
        {
            return null;
        }

        var trigger = _triggers.Find(t =>
            t.idle && t.location == LocationScene.Instance.LocationId);

        return trigger;
    }

    /// <summary>
    /// Ищет триггер события, произошедшего при тапе по карте
    /// </summary>
    public PhraseTriggerLibItem FindItemForLocationTapEvent()
    {
        if (!IsTriggersExist)
        {
            return null;
        }

        var trigger = _triggers.Find(t =>
            t.tapMap && t.location == LocationScene.Instance.LocationId);

        return trigger;
    }

    /// <summary>
    /// Ищет триггер события, произошедшего при тапе по декорации
    /// </summary>
    public PhraseTriggerLibItem FindItemForDecorTapEvent(int decorId)
    {
        if (!IsTriggersExist)
        {
            return null;
        }

        // A decorId of 0 matches the first trigger with no tap decor set.
        var trigger = _triggers.Find(t =>
            t.tapDecor == decorId);

        return trigger;
    }


    /// <summary>
    /// Ищет триггер события, произошедшего при входе в зону декорации
    /// </summary>
    public PhraseTriggerLibItem FindItemForDecorAreaEnterEvent(int decorId)
    {
        if (!IsTriggersExist)
        {
            return null;
        }

        // A decorId of 0 matches the first trigger with no radius decor set.
        var trigger = _triggers.Find(t =>
            t.inDecorRadius == decorId);

        return trigger;
    }

    /// <summary>
    /// Ищет триггер, привязанный к покупке определенного декора
    /// </summary>
    /// <param name="decorId">Id декорации</param>
    public PhraseTriggerLibItem FindItemByDecorId(int decorId)
    {
        if (!IsTriggersExist)
        {
            return null;
        }

        // A decorId of 0 matches the first trigger with no bought decor set.
        var trigger = _triggers.Find(t =>
            t.decorIdBuy == decorId);

        return trigger;
    }

    /// <summary>
    /// Ищет триггер, привязанный к определенному виду анимации
    /// </summary>
    /// <param name="animId">Id анимации</param>
    public PhraseTriggerLibItem FindItemByAnimId(int animId)
    {
        if (!IsTriggersExist)
        {
            return null;
        }

        // An animId of 0 matches the first trigger with no animation set.
        var trigger = _triggers.Find(t =>
            t.animationIdBuy == animId);

        return trigger;
    }

    public PhraseTriggerLibItem FindItemForDecorBuyEvent()
    {
        if (!IsTriggersExist)
        {
            return null;
        }

        var trigger = _triggers.Find(t =>
            t.decorBuy);

        return trigger;
    }

    /// <summary>
    /// Ищет триггер события, произошедшего при выполнении квеста
    /// </summary>
    public PhraseTriggerLibItem FindItemForQuestCompleteEvent(int id)
    {
        if (!IsTriggersExist)
        {
            return null;
        }

        // One trigger can list several quests, and triggers without a quest list are skipped.
        PhraseTriggerLibItem trigger = _triggers.Find(o =>
            o.completedQuestId != null && o.completedQuestId.ToList().Contains(id));

        return trigger;
    }

    /// <summary>
    /// Ищет триггер некоторого количества дней бездействия
    /// </summary>
    /// <param name="daysCount">Количество дней</param>
    public PhraseTriggerLibItem FindItemByInactivityDays(int daysCount)
    {
        if (!IsTriggersExist)
        {
            return null;
        }

        // Unlike the level counts, a retention of 0 is not excluded, so it acts as a fallback for
        // any positive day count. With retentions 0, 3 and 7 and 5 days, the trigger at 3 is
        // chosen. Zero or fewer days returns null.
        var triggers = _triggers.FindAll(t =>
            daysCount >= t.retention && daysCount > 0);

        if (triggers.Count == 0)
        {
            return null;
        }

        int maxRetention = triggers.Max(t => t.retention);
        var trigger = triggers.Find(t => t.retention == maxRetention);

        return trigger;
    }

    public PhraseTriggerLibItem FindItemForLongSilence()
    {
        // Reads entry 7 directly rather than through the cached list.
        return GetItem(7);
    }
}
