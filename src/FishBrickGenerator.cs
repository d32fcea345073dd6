/*
 * Generates fish bricks up to a cap. Load reads the cap and an optional list of allowed colours.
 * When the cap is unset and no condition override applies, the count is unlimited; with an
 * override it follows the Cat condition's target count. totalGenerated rises only when a fish
 * state calls Register, so CanGenerate compares registered fish against the cap.
 */
using System;
using System.Collections.Generic;
using ZalmeNex;

public class FishBrickGenerator : BaseGenerator, IBrickGenerator
{
    private BrickLibItem _libItem;
    private FieldData _field;
    private List<ColorLibItem> _limitToColors;

    public FishBrickGenerator()
    {

    }

    public BrickData TryGenerateBrick(GeneratorCED generatorElement)
    {
        if (CanGenerate() == false)
            return null;

        var color = GetColor(generatorElement);
        if (color == null)
            return null;

        var data = new BrickData();
        var state = new FishBrickState();
        data.LoadManual(_libItem, state, _field);
        state.LoadManual(data, color);
        return data;
    }

    private bool CanGenerate()
    {
        return (totalToGenerate > totalGenerated);
    }

    private ColorLibItem GetColor(GeneratorCED generatorElement)
    {
        // Predefined colours are peeked first. A colour outside the allowed list returns null
        // without consuming it, so the generator element's queue is left unchanged.
        if (generatorElement.HasPredefinedColors)
        {
            // Check if structure has color generator or if color is locked
            ColorLibItem color = generatorElement.PeekAtNextPredefinedColor();
            if (_limitToColors != null && !_limitToColors.Contains(color))
                return null;
            else
                return generatorElement.GetNextPredefinedColor();
        }
        else if (_limitToColors == null)
        {
            return GenerationManager.GetProperColor(generatorElement, _field);
        }
        else
        {
            // With an allowed list and no predefined colours, the choice ignores luck and picks
            // uniformly from the list.
            return _limitToColors.GetRandomElement();
        }
    }

    public void Init(FieldData field)
    {
        _field = field;
        _libItem = BrickLibrary.Instance.GetItem(13);
    }

    public void Load()
    {
        LoadParams(_field.level.LibItem.GetSpecialGeneratorById(9));
    }

    protected override void LoadParams(LevelGeneratorStruct struc)
    {
        base.LoadParams(struc);
        // A maxCount of zero or below without an override means no limit. With an override, the
        // value set by OverrideWithCondition is kept, and it is 0 when there is no Cat condition
        // and no maxCount.
        if (totalToGenerate <= 0 && overrideWithCondition == false)
        {
            totalToGenerate = int.MaxValue;
        }
        if (struc == null)
            return;

        if (string.IsNullOrEmpty(struc.Props.colors))
            return;

        var colorsDescriptionString = struc.Props.colors;
        if (colorsDescriptionString != string.Empty)
        {
            _limitToColors = new List<ColorLibItem>();
            // The colours setting is a comma-separated list of colour ids, e.g. "2,5" gives two
            // allowed colours. int.Parse throws on any entry that is not a number, such as the
            // empty entry in "2,,5".
            string[] colorIDs = colorsDescriptionString.Split(',');
            for (int i = 0; i < colorIDs.Length; i++)
            {
                _limitToColors.Add(ColorLibrary.Instance.GetItem(int.Parse(colorIDs[i])));
            }
        }
        else
        {
            _limitToColors = null;
        }
    }

    protected override void OverrideWithCondition()
    {
        // This reads _field, so Init must run before Load. Without a Cat condition, the loaded
        // maxCount stays in place.
        if (_field.level.conditionManager.Cat != null)
        {
            totalToGenerate = _field.level.conditionManager.Cat.TargetCount;
        }
    }

    protected override void ClearParams()
    {
        base.ClearParams();
        _limitToColors = null;
    }

    public void Clear()
    {
    }

    public void Register(FishBrickState fish)
    {
        totalGenerated++;
    }
}
