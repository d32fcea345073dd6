/*
 * Registers with the field's actor manager and, on each Play call, counts down a period; at zero
 * it shuffles the board through the effects manager and restarts the count.
 */
using System;

public class MandatoryShuffle : IActor
{
    private FieldData _field;
    private int _period;
    private int _left;

    public ActorManager Manager { get; set; }

    public void Init(FieldData field, LevelRuleStruct ruleStruct)
    {
        _field = field;
        _field.actorManager.Add(this);

        _period = Math.Max(1, _period);
        _left = _period;
    }

    public void Play()
    {
        _left--;
        if (_left == 0)
        {
            _field.effectsManager.Shuffle(null);
            _left = _period;
        }
    }

    public void Clear()
    {
        _field.actorManager.Remove(this);
        _field = null;
    }
}
