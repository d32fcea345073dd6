/*
 * A pooled MonoBehaviour that shows one brick. Load takes the brick data, gets a view state from
 * BrickViewStateFactory, registers as the brick's listener and places itself; the state then owns
 * the visible object while this class passes data events on to it. It also holds at most one
 * element view, one running impact animation fed to the field's AnimUpdater, and a hint coroutine
 * that ends the hint after three seconds. Bricks coming from a generator stay hidden until they
 * fall below a threshold under their spawn point or 0.1 s passes. Clear detaches everything so the
 * object can go back to the pool.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public sealed class BrickView : MonoBehaviour
                              , IBrickDataListener
{
    public FieldView fieldView;
    public AnimationData animationData;
    /// <summary>
    /// SetDefaultState restores this scale.
    /// </summary>
    public static Vector3 defaultScale = new Vector3(50, 50, 1);

    private IBrickElementListener _brickElementView;

    public GameObject brickLayer;
    public GameObject brickElementLayer;

    private BrickData _brick; 
    private IBrickViewState _state;    
    private BaseBrickAnimation _currentAnimation;
    private float _rowOfGenerated;
    /// <summary>
    /// -1 means not from a generator, 0 hidden after a generator spawn, 1 shown again.
    /// </summary>
    int _stateAfterGenerated = -1;

    private readonly WaitForSeconds _wait3 = new WaitForSeconds(3);
    private IEnumerator _onHide_Hint;

    private void Awake()
    {
        // Creates a coroutine instance that OnDisable can stop; ShowHint replaces it before
        // starting one.
        _onHide_Hint = HideHint();
    }

    private void OnDisable()
    {
        if (_onHide_Hint != null && MainBehavior.Instance != null)
        {
            // Hint coroutines run on MainBehavior, so disabling this object does not stop them by
            // itself.
            MainBehavior.Instance.StopCoroutine(_onHide_Hint);
        }
    }

    public void Load(BrickData brick, BaseFieldView fieldView)
    {
        animationData = new AnimationData();
        animationData.view = gameObject;
        _brick = brick;
        // The field view must be a FieldView, or the cast throws.
        this.fieldView = (FieldView)fieldView;
        // The state is loaded before positioning, because the generator path reads the state's
        // object through GetCurrentBrick.
        _state = BrickViewStateFactory.PopBrickViewState(brick);
        _state.Load(brick, this);
        brick.listener = this;

        OnBrickPositionChange(false);

        if (brick.BrickElement != null)
        {
            OnBrickElementAdded(brick.BrickElement);
        }
    }

    public Transform GetCurrentBrick()
    {
        return (_state as BaseBrickViewState).GetAnim();
    }

    public void DespawnStateObject()
    {
        if (_state != null)
        {
            _state.DespawnStateObject();
        }
    }

    public void SetDefaultState()
    {
        this.transform.localScale = defaultScale;
    }
   
    public void OnBrickPositionChange(bool fromGenerator = false)
    {
        if (_brick == null)
        {
            Debug.LogWarning("Can't invoke BackFadeFromGenerator, brick data is null");
            return;
        }
        // Rows grow downward on screen: row 2, col 3 gives (180, -120).
        float xPos = BaseFieldView.CELL_SIZE * _brick.floatCol;
        float yPos = -BaseFieldView.CELL_SIZE * _brick.floatRow;
        transform.localPosition = new Vector3(xPos, yPos);

        if (fromGenerator)
        {
            // Spawning at row 0 (y 0) sets the threshold to -44.44, about three quarters of a cell
            // lower.
            _rowOfGenerated = yPos - 44.444443f;             
            SetRenderersEnabled(GetCurrentBrick(), false);
            Invoke("BackFadeFromGenerator",0.1f);
            _stateAfterGenerated = 0;
       } else if (_stateAfterGenerated != -1 && _stateAfterGenerated != 1 && yPos < _rowOfGenerated)
        {
            BackFadeFromGenerator();
        }
    }
    
    void BackFadeFromGenerator()
    {
        _stateAfterGenerated = 1;
        SetRenderersEnabled(GetCurrentBrick(), true);
    }

    // Включение/отключение рендера кирпилча
    void SetRenderersEnabled(Transform root, bool enabled)
    {
        // Children are visited recursively, so every Renderer below the state's object is
        // switched.
        if (root.childCount > 0)
        {
            foreach (Transform child in root)
            {
                SetRenderersEnabled(child, enabled);
            }
        }
        if (root.gameObject.GetComponent<Renderer>() != null)
        {
            root.gameObject.GetComponent<Renderer>().enabled = enabled;
        }
    }

    public void OnBrickBlow(bool isForcedSimple)
    {
        if (_currentAnimation != null)
        {
            ClearCurrentAnimation();
        }

        // The listener is detached first so no brick events reach this view while the state
        // handles the blow.
        _brick.listener = null;
        _state.OnBrickBlow(isForcedSimple);
        _brick = null;
    }

    public void TryUpdateConditionPanel(int colorId)
    {
        ConditionBubble.Create(transform.position, 10, colorId);
    }

    public void OnBrickHit()
    {
        if (_currentAnimation != null)
        {
            ClearCurrentAnimation();
        }
        _state.OnBrickHit();
    }

    public void OnBrickLand(int passedCellCount)
    {
        _state.OnBrickLand();
    }

    public void OnBrickTransform()
    {
    }

    public void OnBrickIsPrimaryInSwap()
    {
    }

    /* IBrickDataListener */

    public void OnStateSpecificDataChanged()
    {
        _state.OnStateSpecificDataChanged();
    }

    public void OnColorChanged()
    {
        _state.OnColorChanged();
    }

    public void ShowHint()
    {
        if (_state != null)
        {
            _state.OnHintStart();
        }
        if (_onHide_Hint != null)
        {
            // A hint already waiting is stopped, so a repeated hint restarts the three-second wait
            // instead of ending early.
            MainBehavior.Instance.StopCoroutine(_onHide_Hint);
        }
        _onHide_Hint = HideHint();
        MainBehavior.Instance.StartCoroutine(_onHide_Hint);
    }

    IEnumerator HideHint()
    {
        yield return _wait3;
        if (_state != null)
        {
            _state.OnHintEnd();
        }
    }

    public void Clear()
    {
        if (_currentAnimation != null)
        {
            ClearCurrentAnimation();
        }
        if (_brickElementView != null)
        {
            _brickElementView.Clear();
            _brickElementView = null;
        }
        _state.Clear();
        // The base PushToPool returns null, which leaves no state until the next Load.
        _state = _state.PushToPool();
        if (_brick != null)
        {
            _brick.listener = null;
            _brick = null;
        }

        fieldView = null;
    }

    public BrickData Brick { get { return _brick; } }

    public void OnImpact(Vector2 source, float strength)
    {
        // FixedCell must be set here, or reading coversBricks throws.
        if (_brick.isCaterpillar || _brick.isLocust || _brick.FixedCell.coversBricks) // Иммун к взрывам
        {
            return;
        }
        // Angle from the source to this brick; a source at (0, 0) and a brick at (60, 0) give
        // angle 0 and a push of (strength, 0).
        float angle = Mathf.Atan2(transform.localPosition.y - source.y, transform.localPosition.x - source.x);

        BrickImpactAnimation anim = new BrickImpactAnimation();
        anim.Init(this);
        anim.OnImpact(new Vector2(strength * Mathf.Cos(angle), strength * Mathf.Sin(angle)));
        // While an animation is running, the new impact is not started.
        if (_currentAnimation == null)
        {
            SetAnimation(anim);
        }
    }

    private void SetAnimation(BaseBrickAnimation anim)
    {
        if (_currentAnimation != null)
        {
            ClearCurrentAnimation();
        }
        fieldView.animUpdater.Push(anim);
        _currentAnimation = anim;
    }

    public void ClearCurrentAnimation()
    {
        if (_currentAnimation == null)
        {
            return;
        }
        if (!_currentAnimation.IsComplete())
        {
            _currentAnimation.ForceComplete();
        }
        // Checked again after ForceComplete, since OnBrickAnimationComplete also clears this
        // field.
        if (_currentAnimation != null && _currentAnimation.IsPlugedIn)
        {
            fieldView.animUpdater.Remove(_currentAnimation);
        }
        _currentAnimation = null;
    }

    public void SwitchState(IBrickViewState targetState)
    {
        // Unlike Clear, the PushToPool result is ignored; targetState replaces the old state
        // without being loaded here.
        _state.Clear();
        _state.PushToPool();
        _state = targetState;
    }

    /* IBrickElementListener */

    public void OnBrickElementAdded(IBrickElement element)
    {
        // Unsupported elements get null from the factory and leave the brick without an element
        // view.
        _brickElementView = BrickElementViewFactory.Create(element);
        if (_brickElementView != null)
        {
            _brickElementView.Init(this, element);
        }
    }

    public void OnBrickElementRemoved(IBrickElement element)
    {
        if (_brickElementView != null)
        {
            _brickElementView.Clear();
            _brickElementView = null;
        }
    }

    public void UpdateBrickPosition(float extraDX = 0, float extraDY = 0)
    {
        if (_brick == null)
        {
            return;
        }
        // Same mapping as OnBrickPositionChange plus offsets; a positive extraDY moves the brick
        // down.
        transform.localPosition = new Vector3(BaseFieldView.CELL_SIZE * _brick.floatCol + extraDX, -BaseFieldView.CELL_SIZE * _brick.floatRow - extraDY);
    }

    public void OnBrickAnimationComplete()
    {
        // Expects a current animation; it throws when _currentAnimation is null.
        if (_currentAnimation.IsPlugedIn)
        {
            fieldView.animUpdater.Remove(_currentAnimation);
        }
        _currentAnimation = null;
    }

    // Смена слоя для использования Горшка
    public void SetSortingLayer(string layerName)
    {
        var rends = transform.GetComponentsInChildren<SpriteRenderer>(); 
        if (rends == null)
        {
            return;
        }
        foreach (SpriteRenderer rend in rends)
        {
            // Every SpriteRenderer under the view moves to the given sorting layer, including
            // those of element views.
            rend.sortingLayerName = layerName;
        }
    }
}
