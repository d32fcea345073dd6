/*
 * Drives a bird that flies across the screen carrying a gift box, which the player taps to open
 * for a crystal reward. Start wires the click handler, finds the cameras, places the bird just off
 * one screen edge and launches two coroutines. Flying loops random flight animations and tweens
 * _birdLocationPoint towards new targets. CheckingPresentAvaible sends the bird off-screen to
 * fetch the box once a present becomes available. Each frame, Update maps that world point through
 * the world camera's viewport into UI-camera space, so the UI bird follows it. When enough taps
 * are counted the box opens and the reward is granted, and OpenBoxEnded clears the opening flag so
 * flight can resume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using ZalmeNex;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class BirdOffer : MonoBehaviour
{
    [SerializeField] private RectTransform _birdForMove;
    [SerializeField] private RectTransform _birdForRotate;
    [SerializeField] private Animator _anim = default;
    [SerializeField] private SkinnedMeshRenderer _rend = default;
    [SerializeField] private Transform _rewardPoint = default;
    [SerializeField] private GameObject _box = default;
    [SerializeField] private GameObject _burstPrefab = default;
    [SerializeField] private Button _button = default;
    [SerializeField] private SkinnedMeshRenderer _boxRenderer = default;
    [SerializeField] private SkinnedMeshRenderer _birdRenderer = default;
    [SerializeField] private Transform _birdLocationPoint = default;
    
    /// <summary>
    /// Looked up by the object name "UI Camera" in SetCameras, and stays null if no such object
    /// exists.
    /// </summary>
    private Camera _uiCamera = default;
    private Camera _worldCamera = default;
    private Tweener _tweener;
    /// <summary>
    /// Update does no positioning until SetReady has placed the bird.
    /// </summary>
    private bool _isReady;
    /// <summary>
    /// Taps still needed to open the box. It is re-rolled after every opening.
    /// </summary>
    private int _tapsToOpenBox;
    /// <summary>
    /// False until the first move animation. Until then Flying chooses only FastFly or SlowFly,
    /// never Dives or Loop.
    /// </summary>
    private bool _birdFlewOnStart;
    /// <summary>
    /// Set while FlyForGift runs. It stops Flying from choosing new moves and stops
    /// CheckingPresentAvaible from starting a second fetch.
    /// </summary>
    private bool _birdFlyingForGift;
    /// <summary>
    /// True while a move tween is running. Flying keeps restarting without choosing a new move
    /// until the tween's OnComplete clears it.
    /// </summary>
    private bool _movingAnim = default;
    private DropData _drop = default;
    /// <summary>
    /// Crystal count granted by the last opening, which ShowReward displays.
    /// </summary>
    private int _lastCrystalDrop;

    private CanvasScaler _canvasScaler;
    private RectTransform _currentCanvasRect;
    private readonly WaitForSeconds _waitForSecond1 = new WaitForSeconds(1);
    private readonly WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();

    /// <summary>
    /// The numeric value is used as a sign: RotateToTarget multiplies the yaw of 125 and the x
    /// scale by it.
    /// </summary>
    private enum BirdSide
    {
        Right = -1,
        Left = 1
    }

    #region CoordinatesCalculation
    private float _leftBoundScreen => 0f;
    /// <summary>
    /// Pixel bounds on the UI camera, with both margins at 20% of its width. For a width of 1000,
    /// the centre is 500, a left spawn lands at -200 and the first target falls between 200 and
    /// 500.
    /// </summary>
    private float _center => _uiCamera.pixelWidth / 2;
    private float _rightBoundScreen => _uiCamera.pixelWidth;
    private float _marginOfScreenOutBounds => _uiCamera.pixelWidth * 0.2f;
    private float _marginOfScreenInBounds => _uiCamera.pixelWidth * 0.2f;

    private bool _isBirdOutOfScreen =>
        GetScreenPos().x < _leftBoundScreen || GetScreenPos().x > _rightBoundScreen;

    /// <summary>
    /// The vertical flight range runs from 0 to 20% of the canvas height and is applied as the
    /// local Y of _birdForMove.
    /// </summary>
    private float _upFlyingBound => _currentCanvasRect.sizeDelta.y * 0.2f;
    private float _downFlyingBound => 0;

    /// <summary>
    /// World X limits for wandering while no present is carried.
    /// </summary>
    private float _minLocationX => -17;
    private float _maxLocationX => 25;
    
    /// <summary>
    /// True only when the offer has a present and the box is visible.
    /// </summary>
    private bool _presentReady =>  UserData.Instance.firstPaySpecialOffer.PresentAvailble() && _box.activeSelf;
    #endregion

    private void Start()
    {
        // The scene's location point replaces the serialized one. SetCameras must run before
        // SetReady, because placement projects through both cameras.
        _currentCanvasRect = WindowsManager.Instance.GetCurrentCanvas().GetComponent<RectTransform>();
        _birdLocationPoint = LocationScene.Instance.BirdLocationPoint;
        SetCounterOfTap();
        _button.onClick.AddListener(OnBirdClick);
        
        SetCameras();
        SetReady();
        
        SetDrop();
        
        SetPresentState();

        StartCoroutine(CheckingPresentAvaible());
    }

    private void Update()
    {
        // The tap button follows the reward point every frame, even before the bird is ready.
        _button.transform.position = _rewardPoint.transform.position;
        if (!_isReady)
            return;

        var worldPos = GetUIWorldPos();
        // Only x and z come from the UI projection, while y stays with the DOLocalMoveY tween. For
        // a location z of 300 the depth becomes 2 - 3 + 94 = 93.
        worldPos.z = 2 - _birdLocationPoint.position.z / 100 + 94;
        _birdForMove.transform.position = new Vector3(worldPos.x, _birdForMove.transform.position.y, worldPos.z);
    }

    #region CoordinatesMethods
    private Vector3 GetScreenPos()
    {
        var localPoint = new Vector3(_birdLocationPoint.position.x, _birdLocationPoint.position.y, _birdLocationPoint.position.z);
        var screenPoint = this._worldCamera.WorldToScreenPoint(localPoint);
        return screenPoint;
    }

    private Vector3 FromScreenToWorldPos(Vector3 screenPos)
    {
        return this._worldCamera.ScreenToWorldPoint(screenPos);
    }
    
    /// <summary>
    /// Converts the world camera's viewport position into the UI camera's world space, so the bird
    /// keeps the same relative screen spot in both views.
    /// </summary>
    private Vector3 GetUIWorldPos()
    {
        var endNewPos = new Vector3(_birdLocationPoint.position.x, _birdLocationPoint.position.y, _birdLocationPoint.position.z);
        var mainCameraViewpoint = _worldCamera.WorldToViewportPoint(endNewPos);
        var uiInWorldPos = _uiCamera.ViewportToWorldPoint(mainCameraViewpoint);
        return uiInWorldPos;
    }
    #endregion

    private void SetCameras()
    {
        _worldCamera = Camera.main;
        _uiCamera = null;
        
        GameObject cameraObj = GameObject.Find("UI Camera");
        if (cameraObj != null)
            _uiCamera = cameraObj.GetComponent<Camera>();
    }

    private void SetReady()
    {
        // The integer overload excludes its upper bound, so each side has an even chance. A left
        // start teleports to -margin and heads for the range from the inner margin to the centre.
        // A right start mirrors this.
        var random = UnityEngine.Random.Range(0, 2);
        if (random == 0) PrepareOutBird(_leftBoundScreen - _marginOfScreenOutBounds, _leftBoundScreen + _marginOfScreenInBounds, _center, BirdSide.Left);
        else PrepareOutBird(_rightBoundScreen + _marginOfScreenOutBounds, _center, _rightBoundScreen - _marginOfScreenInBounds, BirdSide.Right);
        // Flying's first step yields until end of frame, so _isReady is already set before it
        // reads any state.
        StartCoroutine(Flying());
    
        _isReady = true;
    }

    private void SetCounterOfTap()
    {
        // Configured bounds are inclusive because of the +1, so [3,5] yields 3, 4 or 5. Without a
        // two-element setting the fallback is 1 to 4.
        _tapsToOpenBox = SettingsLibrary.Instance.client.birdSpecialOffer.birdTapCount != null 
                         && SettingsLibrary.Instance.client.birdSpecialOffer.birdTapCount.Length > 1 
                             ? UnityEngine.Random.Range(SettingsLibrary.Instance.client.birdSpecialOffer.birdTapCount[0],
                            SettingsLibrary.Instance.client.birdSpecialOffer.birdTapCount[1] + 1)
                             : UnityEngine.Random.Range( 1, 5);
    }
    
    private void SetPresentState()
    {
        if (UserData.Instance.firstPaySpecialOffer.PresentAvailble())
        {
            EnablePresent();
        }
        else
        {
            DisablePresent();
        }
    }

    private void EnablePresent()
    {   
        _box.SetActive(true);
        SetPresentColor(1);
    }

    /// <summary>
    /// Fades the box to transparent over the duration, then hides it, then runs the callback.
    /// </summary>
    private void DisablePresent(float duration = 0, Action onComplete = null)
    {
        var action = new Action(() =>
        {
            _box.SetActive(false);
            onComplete?.Invoke();
        });
        
        SetPresentColor(0, duration, action);
    }

    private void SetPresentColor(float val, float duration = 0, Action onComplete = null)
    {
        // Fades sharedMaterial, so every renderer using that material fades with the box.
        _rend.sharedMaterial.DOFade(val, duration).OnComplete(() =>
        {
            onComplete?.Invoke();
        });
    }

    public void SetVisible(bool state)
    {
        _boxRenderer.enabled = state;
        _birdRenderer.enabled = state;
    }

    /// <summary>
    /// Polls once a second. When a present is available but the box is hidden and no fetch is
    /// running, it starts FlyForGift.
    /// </summary>
    private IEnumerator CheckingPresentAvaible()
    {
        while(true)
        {
            yield return new WaitForSeconds(1);
            if (UserData.Instance.firstPaySpecialOffer.PresentAvailble())
            {
                if(_birdFlyingForGift || _box.activeSelf) continue;
                StartCoroutine(FlyForGift());
            }
        }
    }

    /// <summary>
    /// Every tap bursts and plays a sound, but taps only count while a present is ready. The
    /// counter still drops during Dives, Loop or an opening, so reaching zero then defers the
    /// opening to the next tap in another state.
    /// </summary>
    private void OnBirdClick()
    {
        BurstTap();
        PlaySound();
        if(!_presentReady)
            return;
        
        _tapsToOpenBox--;
        if(_anim.GetCurrentAnimatorStateInfo(0).IsName("Dives"))
            return;
        
        if(_anim.GetCurrentAnimatorStateInfo(0).IsName("Loop"))
            return;
        
        if (_anim.GetBool("OpeningBox"))
            return;

        if(_tapsToOpenBox > 0)
            return;
        
        OpenBox();
        _anim.SetBool("OpeningBox", true);
        _anim.Play("Open");
        _movingAnim = false;
        // Stops the current move tween so the bird stays put while the box opens.
        if(_tweener != null) _tweener.Kill();
        
        PlaySound(true);
    }

    private void PlaySound(bool openBox = false)
    {
        if(openBox)
            AudioManager.Instance.PlaySound("birdFlyStop_2", false, 0.05f);
        else
        {
            // Regular tap sounds are muted while the box-opening animation flag is set.
            if (_anim.GetBool("OpeningBox"))
                return;
            var ran = UnityEngine.Random.Range(0, 2);
            AudioManager.Instance.PlaySound(ran == 0 ? "birdFlyStop" : "birdFlyStop_3", false, 0.05f);
        }
    }

    private void BurstTap()
    {
        var obj = PFPoolManager.Instance.Spawn(_burstPrefab.name, true);
        if (obj == null)
            return;
        
        // Projects the reward point to the screen with the UI camera, then back into the world
        // camera's space at depth 15.
        var scrPos = _uiCamera.WorldToScreenPoint(_rewardPoint.position);
        var pos = _worldCamera.ScreenToWorldPoint(new Vector3(scrPos.x, scrPos.y, 15));
        
        obj.transform.position = pos;
    }

    #region Flying

    /// <summary>
    /// Each pass waits one frame, then polls once a second while the animator's repeatCount stays
    /// positive. If the bird leaves the screen it zeroes repeatCount to stop waiting.
    /// </summary>
    private IEnumerator Flying()
    {
        while (true)
        {
            yield return _waitForEndOfFrame;
            while (_anim.GetInteger("repeatCount") > 0)
            {
                if (_isBirdOutOfScreen)
                {
                    _anim.SetInteger("repeatCount", 0);
                    break;
                }
                
                yield return _waitForSecond1;
            }

            // Breaking leads to the restart at the end, so while the bird is opening, fetching or
            // moving, a fresh Flying re-checks these flags on every frame.
            if (_anim.GetBool("OpeningBox") || _birdFlyingForGift || _movingAnim)
                break;

            var states = new[] {"FastFly", "SlowFly", "Dives","Loop"};
            // The upper bound picks the choices. With every state allowed, all four can play.
            // Off-screen only FastFly can play (4 - 3 = 1), and before the first flight only
            // FastFly or SlowFly (4 - 2 = 2).
            var rand = UnityEngine.Random.Range(0,
                _birdFlewOnStart && !_isBirdOutOfScreen
                    ? states.Length
                    : states.Length - ((_isBirdOutOfScreen)? 3 : 2));
            
            PlayAnim(states[rand]);

            // Only indices 0 and 1 move the bird. Dives and Loop play in place.
            if (rand < 2)
            {
                _birdFlewOnStart = true;
                _movingAnim = true;
                
                var newTargetPos = Vector3.zero;
                if (_presentReady)
                {
                    newTargetPos = SetNewTargetPresent();
                    // The present path returns screen coordinates and needs converting here, while
                    // the non-present path already returns world coordinates.
                    newTargetPos = FromScreenToWorldPos(newTargetPos);
                }
                else
                {
                    newTargetPos = SetNewTargetNonPresent();
                }
                
                var distance = Math.Abs((newTargetPos - _birdLocationPoint.position).x);
                // FastFly covers 6 units per second and SlowFly 4, plus half a second. A 12-unit
                // FastFly takes 12 / 6 + 0.5 = 2.5 s.
                var timeToFly = distance / (rand == 0 ? 6 : 4) + 0.5f;
                
                _tweener = _birdLocationPoint.DOMove(newTargetPos, timeToFly).SetEase(Ease.InOutSine).OnComplete(() =>
                {
                    PlayAnim("Idle");
                    _movingAnim = false;
                });
                
                // Tweens a random height in parallel over the same duration.
                _birdForMove.DOLocalMoveY(UnityEngine.Random.Range(_downFlyingBound, _upFlyingBound), timeToFly);
            }
        }       
        StartCoroutine(Flying());
    }

    /// <summary>
    /// If the bird is past a margin off either edge, it is teleported back to that edge's spawn
    /// point and heads inward. Otherwise it crosses from its current half of the screen into the
    /// other half.
    /// </summary>
    private Vector3 SetNewTargetPresent()
    {
        var direction = Vector3.zero;
        if (GetScreenPos().x < -_marginOfScreenOutBounds)
        {
            direction = PrepareOutBird(_leftBoundScreen - _marginOfScreenOutBounds,
                _leftBoundScreen + _marginOfScreenInBounds, _center, BirdSide.Left);
        }
        else if (GetScreenPos().x > _rightBoundScreen + _marginOfScreenOutBounds)
        {
            direction = PrepareOutBird(_rightBoundScreen + _marginOfScreenOutBounds,
                _center, _rightBoundScreen - _marginOfScreenInBounds, BirdSide.Right);
        }
        else
        {
            direction = GetScreenPos().x < _center
                ? SetNewScreenTarget(_center, _rightBoundScreen - _marginOfScreenInBounds, BirdSide.Left)
                : SetNewScreenTarget(_leftBoundScreen + _marginOfScreenInBounds, _center, BirdSide.Right);
        }

        return direction;
    }

    /// <summary>
    /// Picks a random direction, but forces rightward within 5 units of the minimum X and leftward
    /// within 5 of the maximum. The target is then at least 5 units away. For example, from x = -14
    /// the gap to -17 is 3, so the bird goes right to somewhere in [-9, 25].
    /// </summary>
    private Vector3 SetNewTargetNonPresent()
    {
        var direction = Vector3.zero;
        var marg = 5;
        var right = UnityEngine.Random.Range(0, 2);
        if (Math.Abs(_minLocationX - _birdLocationPoint.position.x) < marg) right = 1;
        else if (_maxLocationX - _birdLocationPoint.position.x < marg) right = 0;
        
        direction = new Vector3(
            right == 0 ? UnityEngine.Random.Range(_minLocationX, _birdLocationPoint.position.x - marg) : UnityEngine.Random.Range(_birdLocationPoint.position.x + marg, _maxLocationX), 
            _birdLocationPoint.position.y, 
            _birdLocationPoint.position.z);
        RotateToTarget(right == 0 ? BirdSide.Left : BirdSide.Right);
        
        return direction;
    }

    /// <summary>
    /// Moves the location point to the given screen X, keeping its current screen Y and depth, then
    /// picks the next target from there.
    /// </summary>
    private Vector3 PrepareOutBird(float teleportUIPosX, 
        float leftBoundPos, 
        float rightBoundPos, 
        BirdSide side)
    {
        var ranPos = GetScreenPos();
        var screenPos = new Vector3(
            teleportUIPosX, 
            ranPos.y,
            ranPos.z);
        _birdLocationPoint.position = FromScreenToWorldPos(screenPos);

        return SetNewScreenTarget(
            leftBoundPos, 
            rightBoundPos, 
            side);
    }

    private Vector3 SetNewScreenTarget(float leftCanvasBound, float rightCanvasBound, BirdSide side)
    {
        var newTargetPos = GetScreenPos();
        newTargetPos = new Vector3(UnityEngine.Random.Range(leftCanvasBound, rightCanvasBound), newTargetPos.y, newTargetPos.z);
        RotateToTarget(side);
        return newTargetPos;
    }

    /// <summary>
    /// The side's sign flips the yaw between +125 and -125 and mirrors the x scale between +1500
    /// and -1500.
    /// </summary>
    private void RotateToTarget(BirdSide birdSide)
    {
        var side = (int) birdSide;
        _birdForRotate.rotation = Quaternion.Euler(_birdForRotate.rotation.x, side * 125, _birdForRotate.rotation.z);
        transform.localScale = new Vector3(side * 1500, 1500, 1500);
        transform.rotation = Quaternion.Euler(_birdForRotate.rotation.x, side * 125, _birdForRotate.rotation.z);
    }

    private void PlayAnim(string state)
    {
        // Setting repeatCount to 3 is what the wait loop in Flying polls before it picks the next
        // move.
        _anim.SetInteger("repeatCount", 3);
        _anim.Play(state);
    }

    #endregion

    #region BirdReward

    private void SetDrop()
    {
        List<DropData> rewards = SettingsLibrary.Instance.client.birdSpecialOffer.birdReward.ToList();
        if (rewards == null) return;
        // Uses the first configured reward that has currency entries, or none if no reward has
        // any.
        _drop = rewards.Find(o => o.data.currency != null && o.data.currency.Length > 0);
    }

    private int GetRandomCrystalCount()
    {
        if (_drop == null)
            return 0;

        return _drop.data.currency.ToList().GetRandomElement().count;
    }

    private void AddReward()
    {
        if (_drop == null) return;
        _lastCrystalDrop = GetRandomCrystalCount();
        // The index of the first entry whose count matches is the one handed to AddCurrency.
        var index = _drop.data.currency.ToList().FindIndex(o => o.count == _lastCrystalDrop);
        if (index < 0) return;
        UserData.Instance.AddCurrency(_drop, false, index);
    }

    private void ShowReward()
    {
        // Nothing is shown when no crystals were granted.
        if (_lastCrystalDrop <= 0) return;
        var prefab = Resources.Load<QuestDropController>("QuestDropController");
        var obj = Instantiate(prefab);

        var gettingPos = new Vector3(_rewardPoint.position.x, _rewardPoint.position.y, _rewardPoint.position.z);

        obj.transform.position = gettingPos;

        obj.Load(_lastCrystalDrop, true, QuestDropController.ETYPE.Crystal);
    }

    #endregion

    /// <summary>
    /// Waits 4 s, then flies linearly off-screen in the current facing direction, to twice the X
    /// limit (-34 or 50), at 7 units per second plus 1 s. From x = 0 to 50 this takes about 8.1 s.
    /// On arrival the box appears.
    /// </summary>
    private IEnumerator FlyForGift()
    {
        _birdFlyingForGift = true;
        yield return new WaitForSeconds(4);
        
        _anim.Play("MoveOut");
        var newTarget = new Vector3(_birdForRotate.rotation.y > 0 ? _minLocationX * 2 : _maxLocationX * 2, _birdLocationPoint.position.y, _birdLocationPoint.position.z);
        RotateToTarget(_birdForRotate.rotation.y > 0 ? BirdSide.Left : BirdSide.Right);

        var distance = Math.Abs((newTarget - _birdLocationPoint.position).x);
        var timeToFly = distance / 7 + 1f;
        
        _birdLocationPoint.DOMove(newTarget, timeToFly).SetEase(Ease.Linear).OnComplete(() =>
        {
            EnablePresent();
            _birdFlyingForGift = false;
        });
    }

    /// <summary>
    /// Records the opening time, re-rolls the tap count and grants the reward immediately. The box
    /// then fades for 1.25 s before the reward popup shows.
    /// </summary>
    private void OpenBox()
    {
        UserData.Instance.firstPaySpecialOffer.SetPresentOpenedTime();
        SetCounterOfTap();
        AddReward();
        DisablePresent(duration: 1.25f, onComplete: ShowReward);
    }

    /// <summary>
    /// Clearing OpeningBox lets Flying pick moves again and restores regular tap sounds.
    /// </summary>
    public void OpenBoxEnded()
    {
        _anim.SetBool("OpeningBox", false);
    }
}
