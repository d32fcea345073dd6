using System.Collections.Generic;

/// <summary>
/// Pathfinder interface
/// </summary>
public interface IPathfinder {
    /// <summary>
    /// Construct a path from one cell to another
    /// </summary>
    List<CellData> GetPath(CellData from, CellData to);
}
