/*
 * Crystal element of grade 1 to 3 that occupies its cell: it blocks bricks, forbids swapping and
 * any fall in or out, and ignores hits. It is taken only through CellData.TryToTakeCrystal, which
 * calls CollectCrystal. CollectCrystal clears hasCrystal at once and starts two timed coroutines,
 * one to notify the listener and one to add CrystalCount to the field and remove the element.
 */
using System.Collections;
using UnityEngine;

public class CrystalCED : BaseCellElementData, ICellFallModifier
{
    public int level;
    private int CrystalCount;

    public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
    {
        base.Init(parentCell, field, param);
        _parentCell.hasCrystal = true;
        level = param.level;
        // Any level other than 1, 2 or 3 is logged and replaced by 1, so GetCountByLVL finds a
        // grade setting.
        TryCorrectLevel();
        blocksBricks = true;
        CrystalCount = GetCountByLVL();
    }

    private void TryCorrectLevel()
    {
        switch (level)
        {
            case 1:
                return;
            case 2:
                return;
            case 3:
                return;
            default:
                Debug.LogWarning($"LEVEL ID {_field.level.LibItem.id}; IMPOSSIBLE CRYSTAL GRADE: {level}; REPLACING WITH 1");
                level = 1;
                return;
        }
    }

    private int GetCountByLVL()
    {
        switch (level)
        {
            case 1:
                return SettingsLibrary.Instance.client.crystalValue.grade1;
            case 2:
                return SettingsLibrary.Instance.client.crystalValue.grade2;
            case 3:
                return SettingsLibrary.Instance.client.crystalValue.grade3;
            default:
                return 0;
        }
    }

    public override bool IsAllowSwap
    {
        get
        {
            return false;
        }
    }

    public bool TestIsAllowsBrickFallOut(bool diagonalMode)
    {
        return false;
    }

    public bool TestIsAllowsBrickFallIn(bool diagonalMode)
    {
        return false;
    }

    public override bool TakeHit(int hitType, ColorLibItem hitColor)
    {
        return false;
    }

    public override CEDParamStruct SaveToObject()
    {
        CEDParamStruct param = new CEDParamStruct();
        param.id = _libItem.id;
        param.level = level;

        return param;
    }

    public void CollectCrystal(bool isTrashCED)
    {
        // Cleared first so that a second TryToTakeCrystal during the delay returns at once.
        _parentCell.hasCrystal = false;
        SingletonBehavior<MainBehavior>.Instance.StartCoroutine(ProceedCollectingCrystal(isTrashCED));
        SingletonBehavior<MainBehavior>.Instance.StartCoroutine(NotifyListener(isTrashCED));
    }
    
    /// <summary>
    /// The listener hears of destruction before removal: at 0.3 s against 0.5 s, or at 0.8 s
    /// against 1 s when a trash element took the hit.
    /// </summary>
    private IEnumerator NotifyListener(bool isTrashCED)
    {
        yield return new WaitForSeconds(isTrashCED ? 0.8f : 0.3f);
        listener.OnDestroyed();
    }
    
    private IEnumerator ProceedCollectingCrystal(bool isTrashCED)
    {
        yield return new WaitForSeconds(isTrashCED ? 1f : 0.5f);
        if (_field != null)
        {
            _field.AddCrystalsCollected(CrystalCount);
        }
        if (_parentCell != null)
        {
            _parentCell.RemoveElement(this);
        }
    }
}
