/*
 * Finds a fewest-step cell path between two cells by breadth-first search over enabled,
 * swap-allowing cross neighbors, returning both ends included, or null.
 */
using System.Collections.Generic;

public class BFSPathfinder : IPathfinder {
  public List<CellData> GetPath(CellData fromCell, CellData toCell) {
    Queue<List<CellData>> queue = new Queue<List<CellData>>();
    List<CellData> visited      = new List<CellData>();

    List<CellData> path = new List<CellData>();
    path.Add(fromCell);
    queue.Enqueue(path);

    while (queue.Count > 0) {
      path = queue.Dequeue();
      CellData current = path[path.Count - 1];

      if (current == toCell) {
        return path;
      }

      // A cell can be queued by several paths; only its first, shortest, dequeue expands it.
      if (visited.Contains(current)) {
        continue;
      }

      visited.Add(current);

      foreach (CellData neighbor in current.GetCrossNeighbor()) {
        if (!neighbor.isEnabled || !neighbor.AllowsSwap) {
          continue;
        }

        // Copied so each queued path stays independent.
        List<CellData> newPath = new List<CellData>(path);
        newPath.Add(neighbor);
        queue.Enqueue(newPath);
      }
    }

    return null;
  }
}
