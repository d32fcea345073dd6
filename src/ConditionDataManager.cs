/*
 * Tracks a level's goal conditions. SetConditions or LoadFromObject builds the list through
 * ConditionDataFactory, and Load then caches typed references to the first condition of five
 * specific types. Gameplay events reach every condition through the Count* methods and
 * SetCurrentScore. Completion is checked with IsComplete (every condition) or
 * IsCompleteMainConditions (all but score). CompletePercentage averages progress through a cache
 * that each mutating call invalidates. Methods that read _conditionList, other than IsComplete,
 * assume SetConditions has already run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class ConditionDataManager
{
    /// <summary>
    /// Used only by SaveToObject, which reads its ConditionList, and by LoadFromObject, which
    /// rebuilds from its LibItem.
    /// </summary>
    private readonly LevelData _level;

    /// <summary>
    /// When true, the next CompletePercentage read recomputes the average. Load, SetCurrentScore
    /// and each Count* method set it; SetConditions does not, so Load must follow it.
    /// </summary>
    private bool _completePercentageIsInvalid;
    private float _completePercentageCache;

    private List<BaseConditionData> _conditionList;

    public event Action onMainConditionsComplete;

    private ScoreConditionData _score;
    private GuideHorizontalConditionData _guidableHorizontal;

    private CatConditionData _cat;

    private BelkaConditionData _belka;

    private FlowerPotConditionData _flowerPot;

    public ConditionDataManager(LevelData level)
    {
        _level = level;
    }

    /// <summary>
    /// Must run after SetConditions, because ConditionByType walks _conditionList. Each typed
    /// reference is null when the level has no condition of that exact type.
    /// </summary>
    public void Load() {
        _guidableHorizontal = ConditionByType(typeof(GuideHorizontalConditionData)) as GuideHorizontalConditionData;
        _cat = ConditionByType(typeof(CatConditionData)) as CatConditionData;
        _score = ConditionByType(typeof(ScoreConditionData)) as ScoreConditionData;
        _belka = ConditionByType(typeof(BelkaConditionData)) as BelkaConditionData;
        _flowerPot = ConditionByType(typeof(FlowerPotConditionData)) as FlowerPotConditionData;
        _completePercentageIsInvalid = true;
    }

    /// <summary>
    /// Compares exact runtime types, so a subclass instance does not match. Returns the first hit,
    /// or null.
    /// </summary>
    public BaseConditionData ConditionByType(Type type)
    {
        foreach (var cond in _conditionList)
        {
            if (cond.GetType() == type)
            {
                return cond;
            }
        }
        return null;
    }

    public void Clear()
    {
    }

    public float CompletePercentage {
        get {
            if(!_completePercentageIsInvalid) {
                return _completePercentageCache;
            }
            // Score conditions are left out of both sum and divisor. A done condition adds 1, any
            // other adds its own fraction. Example: score plus two goals, one done and one at 0.5,
            // gives (1 + 0.5) / 2 = 0.75.
            float count = 0;
            int total = _conditionList.Count;
            for (int i = 0; i < _conditionList.Count; i++)
            {
                if (_conditionList[i].Type == ConditionDataType.SCORE)
                {
                    total--;
                    continue;
                }
                if (_conditionList[i].IsDone)
                {
                    count++;
                    continue;
                }
                count += _conditionList[i].CompletePercentage;
            }
            _completePercentageCache = count / total;
            _completePercentageIsInvalid = false;
            return _completePercentageCache;
        }
    }

    public bool TestScoreOnlyCondition() {
        return _conditionList.Count == 1 && _conditionList[0] is ScoreConditionData;
    }

    public ScoreConditionData Score {
        get {
            return _score;
        }
    }

    /// <summary>
    /// Updates only the first ScoreConditionData in the list.
    /// </summary>
    public void SetCurrentScore(int value) {
        _completePercentageIsInvalid = true;
        foreach(var cond in _conditionList) {
            if(cond is ScoreConditionData) {
                (cond as ScoreConditionData).currentCount = value;
                break;
            }
        }
    }

    public void SetConditions(LevelLibItem libItem, Dictionary<int, ConditionItemSaveData> savedData = null)
    {
        // A null factory result leaves an empty list rather than a null one. The new list replaces
        // the old one, so cached typed references stay stale until Load runs.
        var conds = new List<BaseConditionData>();
        var createdConds = ConditionDataFactory.CreateConditions(libItem, savedData);
        if (createdConds != null)
        {
            conds = conds.Concat(createdConds).ToList();
        }
        _conditionList = conds;
    }

    public bool IsComplete()
    {
        // A null list and an empty list both count as complete. Score conditions are included
        // here.
        if (_conditionList == null)
            return true;
        foreach (var item in _conditionList)
        {
            if (!item.IsDone)
            {
                return false;
            }
        }
        return true;
    }

    public int GetColOfConditions() {
        return _conditionList.Count;
    }

    public bool IsCompleteMainConditions()
    {
        foreach (var item in _conditionList)
        {
            if (item is ScoreConditionData)
                continue;
            if (!item.IsDone)
            {
                return false;
            }
        }
        // Raised on every call that returns true, so repeated checks raise it repeatedly.
        if (onMainConditionsComplete != null)
            onMainConditionsComplete();
        return true;
    }

    public void CountByMatchBlow(BaseMatchData match) {
        _completePercentageIsInvalid = true;
        // Every condition sees every match; each subclass decides whether it counts.
        foreach (var cond in _conditionList)
        {
            cond.CountByMatchBlow(match);
        }
    }

    public void CountByBrickBlow(BrickData brickData) {
        _completePercentageIsInvalid = true;
        foreach (var cond in _conditionList)
        {
            cond.CountByBrickBlow(brickData);
        }
    }

    public void CountByType(int typeId) {
        _completePercentageIsInvalid = true;
        foreach (var cond in _conditionList)
        {
            cond.CountByType(typeId);
        }
    }

    public CatConditionData Cat {
        get {
            return _cat;
        }
    }

    public FlowerPotConditionData FlowerPot {
        get {
            return _flowerPot;
        }
    }

    public List<BaseConditionData> ConditionList {
        get {
            return _conditionList;
        }
    }

    public GuideHorizontalConditionData GuidableHorizontal {
        get {
            return _guidableHorizontal;
        }
    }

    public BelkaConditionData Belka {
        get {
            return _belka;
        }
    }

    public ConditionSaveData SaveToObject()
    {
        Dictionary<int, ConditionItemSaveData> conditionData = new Dictionary<int, ConditionItemSaveData>();
        foreach (BaseConditionData cond in _level.ConditionList)
        {
            // Keyed by type id, so a later condition with the same type overwrites an earlier one.
            conditionData[cond.Type] = cond.SaveToObject();
        }
        return new ConditionSaveData()
        {
            data = conditionData
        };
    }

    public void LoadFromObject(ConditionSaveData file)
    {
        // Rebuild first, then Load, so the typed references point at the restored objects.
        SetConditions(_level.LibItem, file.data);
        Load();
    }

    public bool IsColorInConditions(ColorLibItem color)
    {
        BaseConditionData found = _conditionList.Find((cond) => cond.Color == color);
        return found != null;
    }

    public int[] GetIds()
    {
        // GetIds and GetPercentages return arrays in list order, so the same index refers to the
        // same condition.
        int[] resultIds = new int[ConditionList.Count];
        for (int i = 0; i < resultIds.Length; i++)
        {
            resultIds[i] = ConditionList[i].Type;
        }
        return resultIds;
    }

    public int[] GetPercentages()
    {
        int[] resultPercs = new int[ConditionList.Count];
        for (int i = 0; i < resultPercs.Length; i++)
        {
            resultPercs[i] = ConditionList[i].CompletePercentage100;
        }
        return resultPercs;
    }
}
