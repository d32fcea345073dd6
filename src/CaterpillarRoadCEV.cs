/*
 * Shows one cell of a caterpillar road. Load registers the view as both listeners on the road data
 * and spawns a pooled "caterpillar_road" prefab into the cell's back layer, which is then moved to
 * the field's shell layer. Children of that prefab are found by index: 0 is the bounds group, 1
 * the grain sprite, 2 the blink animator and 3 the grain particles. Border sides facing neighbours
 * whose road order is one less or one more than this cell's are hidden, so neighbouring road cells
 * join up. Grain fades when eaten, and blinking goes through the shared
 * CaterpillarRoadBlinkManager, which Clear also resets.
 */
using DG.Tweening;
using QuickPool;
using UnityEngine;

public class CaterpillarRoadCEV : BaseCellElementView, ICaterpillarRoadListener
{
    /// <summary>
    /// Set in Load by an "as" cast and dereferenced right after, so the element passed in must be a
    /// CaterpillarRoadCED; Clear sets it back to null.
    /// </summary>
    private CaterpillarRoadCED _roadCED;

    private CellView _cellView;
    private CellData _cellData;

    private GameObject _leftBound;
    private GameObject _rightBound;
    private GameObject _topBound;
    private GameObject _bottomBound;

    private SpriteRenderer _grain;
    private ParticleSystem _grainPatricle;

    private Animator _blink;
    private string _animBlink;

    public CaterpillarRoadCEV()
    {
    }

    public override void Load(CellView cellView, BaseCellElementData element)
    {
        base.Load(cellView, element);
        
        _roadCED = element as CaterpillarRoadCED;
        _roadCED.listener = this;
        _roadCED.roadListener = this;

        _cellView = cellView;
        _cellData = _cellView.data;
        
        AddIdleAnim();
    }

    private void AddIdleAnim()
    {
        // SetBounds, SetGrain and the blink lookup below all find children of this prefab by
        // position, so changing the prefab's child order breaks them.
        _baseAnim = PFPoolManager.Instance.Spawn("caterpillar_road", false);
        _baseAnim.transform.SetParent(_cellView.backLayer, false);
        _cellView.fieldView.AddFromCellToShellLayer(_baseAnim);
        
        // The child references must be read before EnableGrain and EnableBounds, which use them.
        SetBounds();
        SetGrain();

        EnableGrain();
        EnableBounds();

        // Child 2 of the prefab holds the Animator that OnBlink restarts.
        _blink = _baseAnim.transform.GetChild(2).GetComponent<Animator>();
        AddBlink();
    }

    private void AddBlink()
    {
        if (_roadCED == null)
        {
            return;
        }
        
        CaterpillarRoadBlinkManager.Instance.StartBlink(_roadCED);
    }

    private void SetBounds()
    {
        Transform boundsParent = _baseAnim.transform.GetChild(0);
        _leftBound = boundsParent.GetChild(0).gameObject;
        _rightBound = boundsParent.GetChild(1).gameObject;
        _topBound = boundsParent.GetChild(2).gameObject;
        _bottomBound = boundsParent.GetChild(3).gameObject;
    }

    private void SetGrain()
    {
        Transform grainTransform = _baseAnim.transform.GetChild(1);
        if (grainTransform != null)
        {
            _grain = grainTransform.GetComponent<SpriteRenderer>();
        }
        
        Transform grainParticleTransform = _baseAnim.transform.GetChild(3);
        if (grainParticleTransform != null)
        {
            _grainPatricle = grainParticleTransform.GetComponent<ParticleSystem>();
        }
    }

    private void EnableGrain()
    {
        // Grain is handled only for cells whose road order is not 0; on the order-0 cell it is
        // left as the prefab spawned it.
        if (_roadCED.Order != 0)
        {
            if (_grain != null)
            {
                _grain.gameObject.SetActive(true);
                // A zero-duration fade sets alpha straight to 1, so a sprite that OnGrainEat faded
                // out earlier shows at full alpha.
                _grain.DOFade(1.0f, 0.0f);
            }
            else
            {
                _grain.gameObject.SetActive(false);
            }
        }
    }

    private void PlayGrain()
    {
        if (_grainPatricle != null)
        {
            _grainPatricle.Play();
        }
    }

    private void EnableBounds()
    {
        // All four sides start visible, and each side that faces an adjacent road step is then
        // turned off.
        _leftBound.gameObject.SetActive(true);
        _rightBound.gameObject.SetActive(true);
        _topBound.gameObject.SetActive(true);
        _bottomBound.gameObject.SetActive(true);

        // Example: this cell has order 5, the left neighbour has order 4 and the top neighbour has
        // order 6, so left and top are hidden while right and bottom stay. A neighbour with order
        // -1 is not on a road and keeps its bound.
        if (CheckRoadPrev(_cellData.leftCell)) { _leftBound.SetActive(false); }
        if (CheckRoadPrev(_cellData.rightCell)) { _rightBound.SetActive(false); }
        if (CheckRoadPrev(_cellData.topCell)) { _topBound.SetActive(false); }
        if (CheckRoadPrev(_cellData.bottomCell)) { _bottomBound.SetActive(false); }
        
        if (CheckRoadNext(_cellData.leftCell)) { _leftBound.SetActive(false); }
        if (CheckRoadNext(_cellData.rightCell)) { _rightBound.SetActive(false); }
        if (CheckRoadNext(_cellData.topCell)) { _topBound.SetActive(false); }
        if (CheckRoadNext(_cellData.bottomCell)) { _bottomBound.SetActive(false); }
  
        // The first cell (order 0) and a cell with Exit == 1 have only one road neighbour, so the
        // side opposite that neighbour is opened too and the road passes straight through the end
        // cell.
        if (_roadCED.Order == 0)
        {
            DisableOppositeBound();
        }

        if (_roadCED.Exit == 1)
        {
            DisableOppositeBound();
        }
    }

    /// <summary>
    /// The checks run in sequence, and each reads state that the earlier ones may already have
    /// changed. Example: with only left hidden, right is hidden too, leaving top and bottom. If
    /// left and top were both hidden, right and bottom are also hidden, so all four sides end up
    /// off.
    /// </summary>
    private void DisableOppositeBound()
    {
        if (!_leftBound.activeSelf) { _rightBound.SetActive(false); }
        if (!_rightBound.activeSelf) { _leftBound.SetActive(false); }
        if (!_topBound.activeSelf) { _bottomBound.SetActive(false); }
        if (!_bottomBound.activeSelf) { _topBound.SetActive(false); }
    }

    /// <summary>
    /// Compares against _cellView.data, which is the same cell that _cellData holds.
    /// </summary>
    private bool CheckRoadPrev(CellData cell)
    {
        return cell != null && cell.CaterpillarRoadOrder != -1 
                            && cell.CaterpillarRoadOrder == _cellView.data.CaterpillarRoadOrder - 1;
    }

    private bool CheckRoadNext(CellData cell)
    {
        return cell != null && cell.CaterpillarRoadOrder != -1 
                            && cell.CaterpillarRoadOrder == _cellView.data.CaterpillarRoadOrder + 1;
    }

    /// <summary>
    /// Fades the grain to transparent over 0.2 s and only deactivates it once the tween completes.
    /// </summary>
    public void OnGrainEat()
    {
        if (_grain != null)
        {
            _grain.DOFade(0.0f, 0.2f).OnComplete(() =>
            {
                _grain.gameObject.SetActive(false);
            });
        }

        // On an exit cell, the grain particles play after a 1.7 s delay scheduled through
        // MainBehavior.Invoke.
        if (_roadCED.Exit == 1)
        {
            SingletonBehavior<MainBehavior>.Instance.Invoke(1.7f, PlayGrain);
        }
    }

    public void OnBlink()
    {
        if (_blink != null)
        {
            // Stopping first and then playing "Go" makes each call restart the blink state.
            _blink.StopPlayback();
            _blink.Play("Go");
        }
    }

    public void SetBlinkStartCell()
    {
        CaterpillarRoadBlinkManager.Instance.ChangeRoadStartCellBlink(_roadCED);
    }

    public override void Clear()
    {
        if (_blink != null)
        {
            // Sets the blink sprite (the first child of the blink object) fully transparent at
            // once, before the pooled object is despawned.
            _blink.transform.GetChild(0).GetComponent<SpriteRenderer>().DOFade(0.0f, 0.0f);
        }
        
        _baseAnim.Despawn();
        _view = null;
        _roadCED = null;
        base.Clear();
        // The manager's Clear is called on the shared instance with no argument, so it is not
        // limited to this cell's road element.
        CaterpillarRoadBlinkManager.Instance.Clear();
    }
}
