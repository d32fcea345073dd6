/*
 * Tracks the field's registered whales and hands out feeding promises in registration order.
 */
using System.Collections.Generic;

public class WhaleManager
{
    private FieldData _field;
    private List<WhaleCED> _whales;
    
    public WhaleManager()
    {
    }

    public void Init(FieldData field)
    {
        _field   = field;
        _whales       = new List<WhaleCED>();
    }
    
    public void Register(WhaleCED whale)
    {
        // The first whale registered after Init or Clear turns on the level's square rule.
        if (_whales.Count == 0)
        {
            _field.level.rulesManager.AddSquareRule();
        }
        _whales.Add(whale);
    }

    public WhaleCED PromiseFeed()
    {
        // Null when every whale is promised full or none is registered.
        for (int i = 0; i < _whales.Count; i++)
        {
            if (!_whales[i].IsPromisedFull)
            {
                _whales[i].PromiseFeed();
                return _whales[i];
            }
        }
        return null;
    }

    public void Clear()
    {
        _whales = new List<WhaleCED>();
    }
}
