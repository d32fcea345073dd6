/*
 * Limits locust spawning using generator limits from the level's special generator 6, handled by
 * the base class, and counts pending locusts toward those limits. The constructor stores the
 * newest instance in a static field so the static comparer can reach the field data, which Init
 * must supply first. The comparer orders locust states by row, by free space above, by path length
 * and by column.
 */
using UnityEngine;

public class LocustManager : BaseGenerator {
	private static LocustManager _instance;
	private FieldData _field;
	/// <summary>
	/// Raised by OnPregeneratedLocust, lowered by OnGeneratedLocust, and saved as pregen.
	/// </summary>
	private int _pregeneratedCount;
    private IPathfinder _pathfinder;

	public LocustManager()
	{
		_instance = this;
        _pathfinder = new BFSPathfinder();
	}

	public void Init(FieldData field)
	{
		_field = field;
	}

	public void Load()
	{
		LoadParams(_field.level.LibItem.GetSpecialGeneratorById(6));
	}

	protected override void ClearParams()
	{
		base.ClearParams();
		_pregeneratedCount = 0;
	}

	public void Clear()
	{
	}

	/// <summary>
	/// Both limits count pending locusts: 2 alive plus 1 pending with a maximum of 3 gives false.
	/// The random roll is made only when both limits pass.
	/// </summary>
	public bool CanGenerate()
	{
		return currentAliveCount + _pregeneratedCount < maxAliveCount &&
			       totalGenerated + _pregeneratedCount < totalToGenerate &&
			       Random.value < probability;
	}

	public void OnGeneratedLocust()
	{
		_pregeneratedCount--;
	}

	public void OnPregeneratedLocust()
	{
		_pregeneratedCount++;
	}

	public void OnLocustSpawned()
	{
		totalGenerated++;
		currentAliveCount++;
	}

	/// <summary>
	/// Only a locust brick lowers the alive count.
	/// </summary>
	public void Trigger(BrickData brick)
	{
		if (brick.State is LocustBrickState)
		{
			currentAliveCount--;
		}
	}
    
    /// <summary>
    /// Lower rows sort first when the rows differ or both locusts have the top row or a swappable
    /// cell above. Otherwise the locust with that space sorts first, then one with no next path
    /// cell sorts last, then the shorter pathToReceiver wins, with null counted as longest.
    /// </summary>
    public static int LocustComparer(LocustBrickState x, LocustBrickState y)
    {
        if (x == y) { return 0;}
        var cellX = x.brick.FixedCell;
        var cellY = y.brick.FixedCell;
        var field = _instance._field;
        var swapManager = field.swapManager;
        // A row of 0 short-circuits before row - 1 is used as an index.
        var merelyHungryX = cellX.row == 0 || swapManager.IsAllowedToSwap(field.cellCols[cellX.col][cellX.row - 1]);
        var merelyHungryY = cellY.row == 0 || swapManager.IsAllowedToSwap(field.cellCols[cellY.col][cellY.row - 1]);
        
        if (merelyHungryX && merelyHungryY || cellX.row != cellY.row)
        {
            return cellX.row.CompareTo(cellY.row);
        }
        if (!merelyHungryX && merelyHungryY)
        {
            return 1;
        }
        if (merelyHungryX && !merelyHungryY)
        {
            return -1;
        }
        var nextCellX = swapManager.GetNextLocustPathCell(cellX);
        var nextCellY = swapManager.GetNextLocustPathCell(cellY);
        if (nextCellX == null) { return nextCellY == null ? 0 : 1; }
        if (nextCellY == null) { return -1; }
        var pathToReceiverXCount = x.pathToReceiver != null ? x.pathToReceiver.Count : int.MaxValue;
        var pathToReceiverYCount = y.pathToReceiver != null ? y.pathToReceiver.Count : int.MaxValue;
        // On equal paths, both moving left sort the larger column first, both moving right sort
        // the smaller column first, and mixed directions sort the larger column first.
        if (pathToReceiverXCount == pathToReceiverYCount)
        {
            if (cellX.col > nextCellX.col && cellY.col > nextCellY.col)
            {
                return cellX.col < cellY.col ? 1 : -1;
            }
            if (cellX.col < nextCellX.col && cellY.col < nextCellY.col)
            {
                return cellX.col > cellY.col ? 1 : -1;
            }
            return cellX.col < cellY.col ? 1 : -1;
        }
        return pathToReceiverXCount > pathToReceiverYCount ? 1 : -1;
    }

    /// <summary>
    /// Raises only the total limit; the alive limit still applies.
    /// </summary>
    public void AddAdditionalLocustToSpawn(int count)
    {
        totalToGenerate += count;
    }

    public override GeneratorSaveData SaveToObject()
	{
		GeneratorSaveData file = base.SaveToObject();
		file.pregen = _pregeneratedCount;
		return file;
	}

	public override void LoadFromObject(GeneratorSaveData file)
	{
		base.LoadFromObject(file);
		_pregeneratedCount = file.pregen;
	}

    public IPathfinder Pathfinder
    {
        get { return _pathfinder; }
    }
}
