/*
 * Sets the target to the board cells left free by the map, minus the condition's count field.
 * SPRAWLER events raise currentCount until the target, while a blown brick in SprawlerBrickState
 * lowers it and calls listener.Reload.
 */
using System.Collections.Generic;

public class SprawlerConditionData : BaseConditionData
{
    public SprawlerConditionData(Condition item, ConditionItemSaveData? savedData, LevelLibItem levelLib) : base(item, savedData, levelLib)
    {
        // Example: 80 cells with 15 excluded give 65. A count of 5 makes it 60, and a count of
        // zero or below keeps 65.
        _targetCount = GetMaxPossibleCount(levelLib.map);
        if(item.fields.count > 0) {
            _targetCount -= item.fields.count;
        }
    }

    public override float CompletePercentage => (float)currentCount / (float)_targetCount;

    private int GetMaxPossibleCount(Map map) 
    {
       // An 8-by-10 grid indexed as 10 * x + y, with x from 0 to 7 and y from 0 to 9. Every cell
       // starts free.
       var preResult = new List<bool>();        
        for (int i = 0; i < 8; i++) {
            for(int j = 0; j < 10; j++) {
                preResult.Add(true);
            }
        }
        if(map.cell != null) {
            foreach(var c in map.cell) {
                preResult[10 * c.x + c.y] = false;
            } 
        }
        if(map.element != null)
        {            
            foreach(var e in map.element) {
                if(e.props.level == 12) {
                    preResult[10 * e.x + e.y] = false;
                }
                if(e.props.level == 25) {
                    // Clears a 3-by-3 block clipped at the edge, so an element at x 6 covers only
                    // x 6 and 7.
                    for(int i = e.x; i < 8 && i < e.x + 3; i++) {
                        for(int j = e.y; j < 10 && j < e.y + 3; j++) {
                            preResult[10 * i + j] = false;
                        }
                    }
                }
            }
        }
        int result = 0;
        for(int i = 0; i < preResult.Count; i++) {
            if(preResult[i]) {
                result++;
            }
        }
        return result;
    }

    public override int TargetCount => _targetCount;

    public override bool IsDone
    {
        get
        {
            return currentCount >= _targetCount;
        }
    }

    public override void CountByType(int typeId)
    {
        if (typeId == ConditionDataType.SPRAWLER && !IsDone)
        {
            currentCount++;
        }        
    }

    public override void CountByBrickBlow(BrickData brick)
    {
        if (brick.State is SprawlerBrickState && !IsDone) {
            currentCount--;
            if (listener != null) 
            {
                listener.Reload();
            }
        }
    }
}
