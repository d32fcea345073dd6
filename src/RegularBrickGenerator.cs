/*
 * Picks one of several brick generators by weight. Each added generator gets a probability
 * conditional on every earlier roll failing, so the list is tried in order with one Random.value
 * roll per entry, adjusted by luck for entries flagged positive or negative. A generator that
 * returns null lets the next entry roll, and null is returned only when every roll or generator
 * fails.
 */
using System;
using System.Collections.Generic;

public class RegularBrickGenerator : IBrickGenerator
{
    private List<RegularBrickGeneratorItem> _items;
    private float _totalWeight;
    private RandomSimpleBrickGenerator _randomSimpleBrickGenerator;
    private FieldData _field;

    public RegularBrickGenerator()
    {
    }

    public void Init(FieldData field)
    {
        _field = field;
        _items = new List<RegularBrickGeneratorItem>();
        _randomSimpleBrickGenerator = new RandomSimpleBrickGenerator();
        _randomSimpleBrickGenerator.Init(field);
    }

    public void Load()
    {
        _randomSimpleBrickGenerator.Load();
    }

    public void AddGuaranteedGenerator()
    {
        AddGenerator(_randomSimpleBrickGenerator);
    }

    public BrickData TryGenerateBrick(GeneratorCED generatorElement)
    {
        foreach (var item in _items)
        {
            // Luck is read only for luck-sensitive entries; the other entries use their plain
            // probability.
            int luck = 0;
            if (item.isPositive || item.isNegative)
                luck = _field.level.luckManager.GetLuck();
            if (UnityEngine.Random.value < item.GetLuckyProbability(luck))
            {
                var brick = item.generator.TryGenerateBrick(generatorElement);
                if (brick != null)
                    return brick;
            }
        }

        return null;
    }

    public void AddGenerator(IBrickGenerator generator, bool isPositive = false, bool isNegative = false)
    {
        _items.Add(new RegularBrickGeneratorItem(generator, generator.Weight, isPositive, isNegative));
        // Every addition recomputes all probabilities, because each one depends on the weight
        // remaining after the earlier entries.
        _totalWeight += generator.Weight;
        UpdateItemsProbabilities();
    }

    public void RemoveGenerator(IBrickGenerator generator)
    {
        int i = 0;
        RegularBrickGeneratorItem item = null;
        for (; i < _items.Count; i++)
        {
            if (_items[i].generator == generator)
            {
                item = _items[i];
                break;
            }
        }

        // An unknown generator leaves the list and weights unchanged.
        if (item == null)
            return;

        _items.RemoveAt(i);
        _totalWeight -= item.weight;
        UpdateItemsProbabilities();
    }

    public float Weight
    {
        get
        {
            // Zero weight means this generator gives nothing when it is placed inside another
            // weighted list.
            return 0f;
        }
    }

    private void UpdateItemsProbabilities()
    {
        var sum = _totalWeight;
        foreach (var item in _items)
        {
            // Each probability is the item's weight over the weight still unassigned. For weights
            // 2, 1, 1: 2/4 = 0.5, then 1/2 = 0.5, then 1/1 = 1, giving overall chances of 0.5,
            // 0.25 and 0.25. Zero-weight items get 0, which avoids dividing 0 by 0.
            item.probability = Math.Abs(item.weight) > 0f ? item.weight / sum : 0f;
            sum -= item.weight;

        }
    }

    public void Clear()
    {
        // Removing the fallback first keeps _totalWeight consistent before the list and total are
        // cleared.
        RemoveGenerator(_randomSimpleBrickGenerator);
        _randomSimpleBrickGenerator.Clear();

        _items.Clear();
        _totalWeight = 0f;
    }
}
