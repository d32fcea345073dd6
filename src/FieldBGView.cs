/*
 * Builds the field background by placing a copy of the cell background prefab for each enabled,
 * non-transparent cell. Init must run before Load. Load scans rows 0–8 and columns 0–10, both ends
 * included. Clear destroys every child that carries a SpriteRenderer.
 */
using UnityEngine;

public class FieldBGView : MonoBehaviour
{
    private FieldData _field;
    
    [SerializeField] private GameObject _cellBg;
    
    private const int BORDER_SIZE = 0;
    
    public void Init(FieldData field)
    {
        _field = field;
    }

    public void Load()
    {
        for (int i = 0; i <= 8; i++)
        {
            for (int j = 0; j <= 10; j++)
            {
                DrawDotFrame(i, j);
                DrawCellBg(i, j);
            }
        }
    }

    private void DrawDotFrame(int row, int col)
    {
    }

    private void DrawCellBg(int row, int col)
    {
        if (TestFieldHasEnabledCell(row, col))
        {
            GameObject cell = Instantiate(_cellBg);
            cell.transform.SetParent(transform, false);
            // Cells sit on a 60-unit grid with rows going downward. For example, row 2, column 3
            // lands at (180, -120).
            cell.transform.localPosition = new Vector3(col * 60, -row * 60);
        }
    }

    private bool TestFieldHasEnabledCell(int row, int col)
    {
        // A null cell returns false, so grid positions with no cell are skipped.
        var cell = _field.GetCell(row, col, true);

        return cell != null && cell.isEnabled && !cell.hasTransparentBody;
    }

    public void Clear()
    {
        SpriteRenderer[] renderers = transform.GetComponentsInChildren<SpriteRenderer>();
        foreach (var i in renderers)
        {
            Destroy(i.gameObject);
        }
    }
}
