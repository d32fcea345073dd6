/*
 * Attaches a counted brick element, by chance, to freshly generated simple bricks. Init stores the
 * field and the library item, and Load reads this generator's special settings. GenerationManager
 * then calls TryGenerateBrickElement on each brick it returns.
 */
using System;
using UnityEngine;

public class AdditionalTimeGenerator : BaseGenerator
{
    private CellElementLibItem _libItem;
    private FieldData _field;
    private int _count;

    public AdditionalTimeGenerator()
    {
    }

    public void Init(FieldData field)
    {
        _field = field;
        _libItem = CellElementLibrary.Instance.GetItem(24);
    }

    public void Load()
    {
        LoadParams(_field.level.LibItem.GetSpecialGeneratorById(8));
    }

    protected override void LoadParams(LevelGeneratorStruct struc)
    {
        base.LoadParams(struc);
        // A missing settings struct, or a count of zero or below, leaves the element count at 0.
        _count = (struc != null && struc.Props.count > 0) ? struc.Props.count : 0;
    }

    protected override void ClearParams()
    {
        base.ClearParams();
        _count = 0;
    }

    public void TryGenerateBrickElement(BrickData brick)
    {
        // Only simple bricks qualify. Random.value is compared with the loaded probability, so a
        // probability of 0 never spawns. For example, 0.2 spawns on about one roll in five.
        if (brick.State is SimpleBrickState && UnityEngine.Random.value < probability)
        {
            _field.SpawnBrickElement(brick, new BrickParams()
            {
                id = _libItem.id,
                count = _count
            });
            currentAliveCount++;
            totalGenerated++;
        }
    }

    public void OnAdditionalTimeBlown()
    {
        // Balances the increment made when the element was spawned, so currentAliveCount tracks
        // elements still on the field.
        currentAliveCount--;
    }
}
