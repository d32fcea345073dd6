using UnityEngine;

/// <summary>
/// Marks the brick the player has picked as the swap source. One highlight sprite
/// ("Level/brick_highlight") is made on first use under the field's highlighter layer and moved to
/// the picked cell, using the same 60-unit cell layout as the cell views.
/// </summary>
public class BrickHighlighter : IBrickHighlighter
{
    private readonly Transform _layer;
    private GameObject _highlight;

    public BrickHighlighter(Transform layer)
    {
        _layer = layer;
    }

    public void Highlight(CellData cell)
    {
        if (cell == null)
        {
            Hide();
            return;
        }

        if (_highlight == null)
        {
            GameObject prefab = Resources.Load<GameObject>("Level/brick_highlight");
            if (prefab == null)
            {
                return;
            }

            _highlight = Object.Instantiate(prefab, _layer);
        }

        // Rows grow downwards, as in CellView.SetPos: row 3, col 2 gives (120, -180).
        _highlight.transform.localPosition = new Vector3(BaseFieldView.CELL_SIZE * cell.col, -BaseFieldView.CELL_SIZE * cell.row);
        _highlight.SetActive(true);
    }

    public void Hide()
    {
        if (_highlight != null)
        {
            _highlight.SetActive(false);
        }
    }
}
