/*
 * Owns the on-screen field: one CellView per cell and one pooled BrickView per brick, kept in a
 * list and in a lookup by brick data. Init builds the cell views. Load then loads the cells,
 * creates views for the bricks already on the field, registers as the field's listener, and
 * positions and zooms the main camera. Tick advances the timeline and brick animations. Field
 * events add brick views, push nearby bricks away from blows and reset the match counter when the
 * field settles. Clear finishes pending animations and returns every brick view to the pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using QuickPool;

public class BaseFieldView : MonoBehaviour, IFieldDataListener
{
    public static MonoBehaviorPool<BrickView> brickViewPool;
    /// <summary>
    /// SetCameraZoom uses this as the reference screen ratio and also as the upper clamp of the
    /// zoom factor.
    /// </summary>
    private const float REFERENCE_ASPECT_RATIO = 1.7f;
    /// <summary>
    /// The zoom factor is scaled by the column count divided by this, so a field 10 columns wide
    /// keeps the aspect-based factor unchanged.
    /// </summary>
    private const float FIELD_CELL_COUNT = 10;

    public const int CELL_SIZE = 60;
    public const float CELL_HALF_SIZE = CELL_SIZE * 0.5F;
    public const int IMPACT_SCALE = 1;

    protected FieldData _field;
    protected FieldBGView _fieldBGView;
    //Использовать для получения только текущих кирпичиков
    protected Dictionary<BrickData, BrickView> _brickViewsByBrick = new Dictionary<BrickData, BrickView>();
    //Использовать для обращения только к текущим клеткам
    protected List<CellView> _cellList = new List<CellView>();
    protected Dictionary<CellData, CellView> _cellViewsByCell = new Dictionary<CellData, CellView>();

    protected int _matchCount;
    protected float _middleX;
    protected float _middleY;
    /// <summary>
    /// Holds every spawned brick view, including ones already dropped from _brickViewsByBrick by
    /// OnFieldBrickRemoved, so Clear can still return them to the pool.
    /// </summary>
    protected LinkedList<BrickView> _brickViewList;
    public AnimUpdater animUpdater;       
    public TimeLineManager timeLineManager = new TimeLineManager();           
    [SerializeField]
    protected Transform _brickLayer;
    [SerializeField]
    protected Transform _backCellLayer;
    [SerializeField]
    protected Transform _frontCellLayer;
    [SerializeField]
    protected Transform _bossLayer;
    [SerializeField]
    protected Transform _shellLayer;
    [SerializeField]
    protected Transform _brickHighlighterLayer;
    [SerializeField]
    public Transform trashView;
    [SerializeField]
    public Transform animationLayer;
    [NonSerialized]
    public Transform highlighter;
    public BrickHighlighter brickHighlighter;

    /// <summary>
    /// Only this class or a subclass can set it; CellSizeScaledByMultipiler multiplies CELL_SIZE by
    /// it.
    /// </summary>
    public static float FieldScaleMultipiller
    {
        get;
        protected set;
    }
    public static float CellSizeScaledByMultipiler
    {
        get
        {
            return CELL_SIZE * FieldScaleMultipiller;
        }
    }

    private void Awake()
    {
        // The pool is loaded here so it is ready before any brick view is spawned in Load.
        PFPoolManager.Instance.Load();
    }

    /// <summary>
    /// Must run before Load, since it creates the cell views and the background view that Load
    /// uses; a FieldBGView must exist in the scene.
    /// </summary>
    public void Init(FieldData field)
    {
        _field = field;
        _brickViewList = new LinkedList<BrickView>();
        _fieldBGView = FindObjectOfType<FieldBGView>();
        _fieldBGView.Init(_field);
        brickHighlighter = new BrickHighlighter(_brickHighlighterLayer);
        animUpdater = new AnimUpdater();

        CreateCellViews();
    }

    public virtual void Load()
    {
        _fieldBGView.Load();
        LoadCells();
        CreateBrickViews();

        // Registered only after the initial brick views exist.
        _field.listener = this;

        RearrangeToCenter();

        // Centre of the occupied columns in field units, e.g. columns 0..8 give (0 + 9) * 60 / 2 =
        // 270.
        _middleX = ((_field.MinCellCol + (_field.MaxCellCol + 1)) * CELL_SIZE) / 2f;
        _middleY = ((_field.MinCellRow + (_field.MaxCellRow + 1)) * CELL_SIZE) / 2f;
    }

    private void LoadCells()
    {
        foreach (var pair in _cellViewsByCell)
        {
            pair.Value.Load();
        }
    }

    private void CreateBrickViews()
    {
        // The next node is read before handling the current one, so the walk does not rely on the
        // current node's links after the callback.
        var node = _field.brickList.First;
        while (node != null)
        {
            var next = node.Next;
            OnFieldBrickAdded(node.Value);
            node = next;
        }
    }

    private void CreateCellViews()
    {
        //Заполняем _cellList клетками из FieldData
        foreach (var cell in _field.cells)
        {
            var cellView = new CellView(cell, this);
            cellView.backLayer.parent = _backCellLayer;
            cellView.frontLayer.parent = _frontCellLayer;
            // Cell (row 2, col 3) goes to (180, 120); brick views use a negative row offset
            // instead.
            cellView.SetPos((float)CELL_SIZE * cell.col, (float)CELL_SIZE * cell.row); 
            _cellViewsByCell[cell] = cellView;
            _cellList.Add(cellView);
        }
    }

    private void RearrangeToCenter()
    {
        // Camera y depends on row parity: odd row counts use -240, even ones -210.
        int camY = _field.RowCount % 2 > 0 ? -240 : -210;
        Camera.main.transform.localPosition = new Vector3(CalculateCameraX(), camY, -100.0f);

        SetCameraZoom();
    }

    float CalculateCameraX()
    {
        LevelUtility levelUtility = new LevelUtility();
        float camX = 0;
        // For columns 0..8, size 9 is odd, camW is 4 and the camera centres on that cell; for
        // columns 0..9, size 10 gives camW 5, decremented to 4, and the camera sits on that cell's
        // lower right corner, between columns 4 and 5.
        int size = _field.MaxCellCol - _field.MinCellCol + 1; // ширина поля - в ячейках
        int camH = _field.MaxCellRow / 2;
        int camW = _field.MinCellCol + size / 2;
        if (size % 2 == 0)
        {
            //позиционирование на правый нижний угол ячейки
            camW--;
            camX = levelUtility.CalculateCellLowerRightCornerWorldPosition(camH, camW).x;
        }
        else
        {
            //позиционирование в центр ячейки
            camX = levelUtility.CalculateCellWorldPosition(camH, camW).x;
        }
        return camX;
    }

    void SetCameraZoom()
    {
        // On a 16:9 screen with 10 columns, koef is 1.7 / 1.78 ≈ 0.96, clamped up to 1, giving
        // size 260; with 15 columns it is about 1.43, giving about 373, and it never exceeds 1.7,
        // or 442.
        float koef = REFERENCE_ASPECT_RATIO / ((float)Screen.width / Screen.height);
        koef *= (_field.MaxCellCol + 1.0f) / FIELD_CELL_COUNT;
        
        if (koef > REFERENCE_ASPECT_RATIO)
        {
            koef = REFERENCE_ASPECT_RATIO;
        }
        else if (koef < 1)
        {
            koef = 1;
        }
        Camera.main.orthographicSize = 260 * koef;
    }

    public void Tick(int timePassed)
    {
        // The timeline advances before the brick animations on each tick.
        timeLineManager.Update(timePassed);
        animUpdater.Update(timePassed);        
    }

    public void OnFieldBrickAdded(BrickData brick)
    {        
        // The view goes into both the list and the lookup; adding the same brick twice replaces
        // the lookup entry but leaves the first view in the list.
        var brickView = PFPoolManager.Instance.Spawn<BrickView>("brick_view");
        AddBrickView(brickView);
        brickView.Load(brick, this);
        _brickViewsByBrick[brick] = brickView;
    }
    private void AddBrickView(BrickView brickView)
    {
        brickView.transform.SetParent(_brickLayer, false);
        _brickViewList.AddLast(brickView);
    }

    public void OnFieldBrickRemoved(BrickData brick)
    {
        // Only the lookup entry is dropped; the view stays in _brickViewList until RemoveBrickView
        // or Clear.
        _brickViewsByBrick.Remove(brick);
    }

    public void OnBrickBlow(BrickData brick)
    {
        // Garbage and antiline bricks push their neighbours with strength 12, all others with 1.5.
        float strengthRatio = (brick.State is GarbageBrickState || brick.State is AntilineBrickState ? 12 : 1.5f);
        if (brick.FixedCell != null)
        {
            ImpactFrom(brick.FixedCell, strengthRatio);
        }
    }

    public void OnMatchBlow(BaseMatchData matchData)
    {
        int ratio = 0; // brick gravity
        float strengthRatio = 1.5f;
        float power = 2.0f;

        for (int i = 0; i < matchData.cells.Count; i++)
        {
            ImpactFrom(matchData.cells[i], ratio * strengthRatio, power);
        }
        // Counts match blows since the field last became stable.
        _matchCount++;
    }

    public void ImpactFrom(CellData cell, float strengthRatio, float power = 2.0f)
    {
        if (cell == null)
        {
            Debug.LogWarning("Can't Invoke ImpactFrom, cell data is null");
            return;
        }
        if (_field == null)
        {
            Debug.LogWarning("Can't Invoke ImpactFrom, field data is null");
            return;
        }

        strengthRatio *= 1;

        // The push origin is the source cell's centre, e.g. cell (row 2, col 3) gives (210, 150).
        Vector2 vector = new Vector2(cell.col * CELL_SIZE + CELL_HALF_SIZE, cell.row * CELL_SIZE + CELL_HALF_SIZE);

        for (int x = 0; x < _field.cells.Length; x++)
        {
            if (_field.cells[x].fixedBrick != null)
            {
                // Every fixed brick must have a view in the lookup, since the indexer throws for a
                // missing key.
                var brickView = _brickViewsByBrick[_field.cells[x].fixedBrick];
                if (brickView == null || brickView.Brick == null)
                    continue;
                // Squared distance in cells; the source cell itself has 0 and is skipped.
                float dist = (cell.col - _field.cells[x].col) * (cell.col - _field.cells[x].col) +
                                                           (cell.row - _field.cells[x].row) * (cell.row - _field.cells[x].row);
                if (dist < 0.1f)
                    continue;

                // With the default power 2 the squared distance is used as is, so strength falls
                // off as 1/d²: strength 12 two cells away gives 12 / 4 = 3, times a random 0.8 to
                // 1.0, so 2.4 to 3.
                dist = Mathf.Pow(dist, power / 2f);
                float value = strengthRatio / dist * (0.8f + 0.2f * UnityEngine.Random.Range(0f, 1f));
                // Weaker pushes are dropped; with strength 1.5 only bricks at a squared distance
                // of 7 or less can pass.
                if (Mathf.Abs(value) > 0.2f)
                {
                    brickView.OnImpact(vector, value);
                }
            }
        }
    }

    public void OnTimeBombBoom(BrickData brick)
    {


    }

    public virtual void OnStable()
    {
        _matchCount = 0;
    }

    public void OnTempStable()
    {
        _matchCount = 0;
    }

    public void OnSwap()
    {

    }

    public void OnFeedBelka(CellData fromCell, CellData middleBody, float conditionTime)
    {

    }

    public void AddFromCellToBossLayer(GameObject target)
    {
        // The object moves to the boss layer at its old parent's local position rather than its
        // own.
        var cell = target.transform.parent;
        target.transform.SetParent(_bossLayer, false);
        target.transform.localPosition = cell.localPosition;
    }

    public void AddFromCellToShellLayer(GameObject target)
    {
        var cell = target.transform.parent;
        target.transform.SetParent(_shellLayer, false);
        target.transform.localPosition = cell.localPosition;
    }

    /// <summary>
    /// The state object is despawned first, then the view leaves the list, is cleared and goes back
    /// to the pool; the lookup entry is left for OnFieldBrickRemoved.
    /// </summary>
    public void RemoveBrickView(BrickView brickView)
    {
        brickView.DespawnStateObject();
        _brickViewList.Remove(brickView);
        brickView.Clear();
        brickView.gameObject.Despawn();
    }

    #region Get Functions
    public BrickView GetBrickView(BrickData brick)
    {
        // Throws for a brick that has no view.
        return _brickViewsByBrick[brick];
    }

    public CellView GetCellView(CellData cell)
    {
        return _cellViewsByCell[cell];
    }
    #endregion

    public void Clear()
    {
        // ForceComplete is repeated until IsEmpty, so every pending animation is finished before
        // brick views are cleared.
        while (!animUpdater.IsEmpty)
        {
            animUpdater.ForceComplete();
        }
        timeLineManager.Clear();
        _fieldBGView.Clear();
        // Detached before the views are cleared so field events stop reaching this view.
        _field.listener = null;
        foreach (var pair in _cellViewsByCell)
        {
            pair.Value.Clear();
        }
        var node = _brickViewList.First;
        while (node != null)
        {
            var current = node;
            var next = node.Next;
            // Unlike RemoveBrickView, the game object goes back to the pool before the view is
            // cleared.
            current.Value.DespawnStateObject();
            current.Value.gameObject.Despawn();
            current.Value.Clear();
            node = next;
        }
        _brickViewList.Clear();
        _brickViewsByBrick.Clear();
    }
}
