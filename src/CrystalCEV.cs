/*
 * Shows a crystal element with a pooled "diamond_{level}gr" prefab (level 2 spawns "diamond_2gr")
 * and hands shining and the destruction effect to the prefab's CrystalFieldAnimHelper.
 */
using UnityEngine;
using QuickPool;

public class CrystalCEV : BaseCellElementView
{
    public bool IsStatic = true;

    private int _level;

    private CrystalCED _crystalCED;
    private CrystalFieldAnimHelper _animHelper;

    public CrystalCEV() { }

    public override void Clear()
    {
        
    }

    public override void Load(CellView cellView, BaseCellElementData element)
    {
        base.Load(cellView, element);
        
        _crystalCED = (CrystalCED)element;
        _level = _crystalCED.level;

        string spawnCrystalName = "diamond_" + _level + "gr";
        _baseAnim = PFPoolManager.Instance.Spawn(spawnCrystalName, false);
        _animHelper = _baseAnim.GetComponent<CrystalFieldAnimHelper>();

        _baseAnim.transform.parent = _view.backLayer;
        _baseAnim.transform.position = _view.backLayer.position;
        // Shining is turned off when the cell also holds trash.
        _animHelper.EnableShining(!cellView.data.hasTrash);
    }

    public override void OnDestroyed()
    {
        // The object is detached from the cell layer before the helper sends its pieces away.
        _baseAnim.transform.parent = null;
        _animHelper.EnableShining(false);

     	_animHelper.OnCellElementDestroyed ();
    }
}
