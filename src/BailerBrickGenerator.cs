/*
 * Runs a flower-pot cycle of bailer bricks. Load builds one colour per pot required by the
 * FlowerPot condition and starts the first pot, which allows BAILERS_PER_POT bailers. Each
 * registered bailer reduces that quota. Each collected one is counted, and the fourth collected
 * starts the next pot unless the condition is done. Without a FlowerPot condition the quota stays
 * 0, so no bailers are ever produced.
 */
using System;
using System.Collections.Generic;
using ZalmeNex;

public class BailerBrickGenerator : BaseGenerator, IBrickGenerator
{
    /// <summary>
    /// Both the generation quota per pot and the number of collections that complete a pot.
    /// </summary>
    public static readonly int BAILERS_PER_POT = 4;
    private BrickLibItem _libItem;
    private FieldData _field;
    private ColorLibItem _currentColor;
    private ConditionDataManager _conditions;
    private List<ColorLibItem> _availableColors;
    /// <summary>
    /// Remaining bailers allowed for the current pot; TryGenerateBrick returns null once it reaches
    /// 0.
    /// </summary>
    private int _bailersToGenerate;
    private int _bailersCollected;

    public BailerBrickGenerator()
    {

    }

    public BrickData TryGenerateBrick(GeneratorCED generatorElement)
    {
        // The quota check comes first, so no colour is drawn once the pot's bailers are used up.
        if (CanGenerate() == false)
            return null;

        var color = GetColor(generatorElement);
        if (color == null)
            return null;

        var data = new BrickData();
        var state = new BailerBrickState();
        data.LoadManual(_libItem, state, _field);
        // The state is loaded after the brick and is handed this generator.
        state.LoadManual(data, this);
        return data;
    }

    private bool CanGenerate()
    {
        return (_bailersToGenerate > 0);
    }

    private ColorLibItem GetColor(GeneratorCED generatorElement)
    {
        return GenerationManager.GetProperColor(generatorElement, _field);
    }

    public void Init(FieldData field)
    {
        _field = field;
        _conditions = _field.level.conditionManager;
        _libItem = BrickLibrary.Instance.GetItem(17);
    }

    private void InitColors()
    {
        // One colour is prepared per target pot, so the list length equals TargetCount.
        int count = _conditions.FlowerPot.TargetCount;
        if (count == 0)
            throw new Exception("BailerBrickGenerator -> Init: pots count must be setted!");

        ColorLibItem filterColor = null;
        _availableColors = new List<ColorLibItem>(count);
        for (int i = 0; i < count; i++)
        {
            ColorLibItem color = _field.level.GetRandomColor(filterColor);
            _availableColors.Add(color);

            // Each draw passes the previously drawn colour to GetRandomColor as its filter
            // argument.
            filterColor = color;
        }
    }

    public void Load()
    {
        LoadParams(_field.level.LibItem.GetSpecialGeneratorById(15));
        // Pots are set up only when the level has a FlowerPot condition.
        if (_conditions.FlowerPot != null)
        {
            InitColors();
            StartNextPot();
        }
    }

    protected override void LoadParams(LevelGeneratorStruct struc)
    {
        base.LoadParams(struc);
    }

    protected override void ClearParams()
    {
        base.ClearParams();
    }

    public void Clear()
    {
    }

    public void Register(BailerBrickState bailer)
    {
        // The quota drops when a bailer registers, not when TryGenerateBrick returns it.
        _bailersToGenerate--;
    }

    public void IncrementCollectedCount()
    {
        _bailersCollected++;
        // An exact match is needed. The counter is reset in StartNextPot, so reaching 4 ends the
        // pot once.
        if (BailersCollected == BAILERS_PER_POT)
            CompleteCurrentPot();
    }

    private void CompleteCurrentPot()
    {
        if (_conditions.FlowerPot.IsDone == false)
            StartNextPot();
    }

    private void StartNextPot()
    {
        if (_availableColors.Count > 0)
        {
            _bailersCollected = 0;
            _bailersToGenerate = BAILERS_PER_POT;
            // The colour is removed from the list, so every pot uses up one prepared colour.
            // Starting more pots than TargetCount throws below.
            _currentColor = _availableColors.Pop();
            _conditions.FlowerPot.CurrentColor = _currentColor;
        }
        else
        {
            throw new Exception("BailerBrickGenerator -> StartNextPot: Can't start new pot. Colors are empty");
        }
    }

    public ColorLibItem CurrentColor
    {
        get { return _currentColor; }
    }

    public int BailersCollected
    {
        get { return _bailersCollected; }
    }
}
