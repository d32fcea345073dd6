/*
 * Owns the brick generation chain for a field. Init creates or picks up each special generator,
 * and Load reads their settings and registers them, in a fixed order, with the weighted
 * RegularBrickGenerator. TryGenerateBrick asks each entry of _generators in turn and offers the
 * first brick produced to the additional-time generator. Init must run before Load, and Clear
 * removes the registrations so Load can rebuild the chain.
 */
using System.Collections.Generic;

public class GenerationManager
{
    private List<IBrickGenerator> _generators;
    private RegularBrickGenerator _regularGenerator;
    private GarbageBrickGenerator _garbageBrickGenerator;
    private AntilineBrickGenerator _antilineBrickGenerator;
    private RuneBrickGenerator _runeBrickGenerator;
    private TimerBombBrickGenerator _timerBrickGenerator;
    private AdditionalTimeGenerator _additionalTimeGenerator;
    private FishBrickGenerator _fishGenerator;
    private BailerBrickGenerator _bailerGenerator;

    public GenerationManager()
    {
    }

    public void Init(FieldData field)
    {
        // _generators holds only the regular generator, which wraps every special generator
        // through its weighted list.
        _generators = new List<IBrickGenerator>();
        _regularGenerator = new RegularBrickGenerator();
        _regularGenerator.Init(field);
        InsertGenerator(_regularGenerator);

        _garbageBrickGenerator = new GarbageBrickGenerator();
        _garbageBrickGenerator.Init(field);

        _antilineBrickGenerator = new AntilineBrickGenerator();
        _antilineBrickGenerator.Init(field);

        // The fish, bailer, rune, timer and additional-time generators are the field's own
        // instances. Only the fish generator is initialised here.
        _fishGenerator = field.fishManager;
        _fishGenerator.Init(field);

        _bailerGenerator = field.bailerManager;

        _runeBrickGenerator = field.runeManager;
        _timerBrickGenerator = field.timerBombManager;
        _additionalTimeGenerator = field.additionalTimeManager;
    }

    public void Load()
    {
        _regularGenerator.Load();
        _garbageBrickGenerator.Load();
        _antilineBrickGenerator.Load();
        // The flags mark garbage, antiline and timer bombs as affected negatively by luck, and
        // fish and bailers positively; runes ignore luck.
        _regularGenerator.AddGenerator(_garbageBrickGenerator, false, true);
        _regularGenerator.AddGenerator(_antilineBrickGenerator, false, true);
        _regularGenerator.AddGenerator(_runeBrickGenerator);
        _regularGenerator.AddGenerator(_timerBrickGenerator, false, true);
        _regularGenerator.AddGenerator(_fishGenerator, true, false);
        _regularGenerator.AddGenerator(_bailerGenerator, true, false);
        // The random simple generator must be added last. It then gets the remaining weight, so a
        // plain brick is produced when every special roll fails.
        _regularGenerator.AddGuaranteedGenerator();
        _additionalTimeGenerator.Load();
    }

    public void Clear()
    {
        _regularGenerator.Clear();
        _garbageBrickGenerator.Clear();
        _antilineBrickGenerator.Clear();
        _generators.Clear();
        // After clearing, the chain is back to the regular generator alone, so another Load can
        // add the special generators again.
        InsertGenerator(_regularGenerator);
    }

    public void InsertGenerator(IBrickGenerator generator)
    {
        // Inserting at index 0 makes a later insertion be asked before earlier ones.
        _generators.Insert(0, generator);
    }

    public BrickData TryGenerateBrick(GeneratorCED generatorElement)
    {
        foreach (var generator in _generators)
        {
            var brick = generator.TryGenerateBrick(generatorElement);
            if (brick != null)
            {
                // Only the returned brick is offered the extra element; it is added only when that
                // brick is simple and the chance roll succeeds.
                _additionalTimeGenerator.TryGenerateBrickElement(brick);
                return brick;
            }
        }
        return null;
    }

    public static ColorLibItem GetProperColor(GeneratorCED generatorElement, FieldData field)
    {
        var luck = field.level.luckManager.GetLuck();
        // Non-zero luck lets the luck manager choose a colour for the generator's cell, with its
        // flag set for positive luck. Zero luck falls back to a random level colour.
        if (luck != 0)
            return field.level.luckManager.GetColorToFillCell(generatorElement.ParentCell, luck > 0);
        return field.level.GetRandomColor();
    }
}
