/*
 * Drives one skin chest on a chest-selection screen: it loads the chest's purchase data through a
 * SkinChestControllerBase, wires the about button and buy handler, and plays DOTween and Animator
 * sequences. The owning SkinChestsWindow should call Load first, because Load stores the window
 * reference and the chest's rest position and scale that Reload later restores. Show fades in the
 * buttons and then adds listeners, Open moves the chest to the body and then to the opened point,
 * and Reload shrinks it back and restarts the random idle loop.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SkinChestController : MonoBehaviour
{
    [SerializeField] private RectTransform _body;
    [SerializeField] private RectTransform _chest;
    [SerializeField] private SkinChestLibrary.ChestType _chestType;
    [SerializeField] private RectTransform _openedChestPoint;
    [SerializeField] private Animator _animator;
    [Header("Buttons")]
    [SerializeField] private Button _aboutBtn;
    [SerializeField] private CanvasGroup _buttonsCanvasGroup;
    [Header("Definiton")]
    [SerializeField] private int _marketId;
    [SerializeField] private int _bankId;
    [SerializeField] private SkinChestControllerBase _skinChestBase;

    /// <summary>
    /// Scale the chest grows to during Open, 80 on each axis.
    /// </summary>
    private Vector3 _dropScale = new Vector3(80, 80, 80);
    private Vector3 _startPosition;
    private Vector3 _startScale;
    private Coroutine _idleCoroutine;
    private SkinChestsWindow _skinChestsWindow;

    public RectTransform Chest => _chest;
    public MarketLibItem MarketLibItem => _skinChestBase != null ? _skinChestBase.MarketLibItem : null;
    public BankLibItem BankLibItem => _skinChestBase != null ? _skinChestBase.BankLibItem : null;
    public IPurchasable PurchasableItem => _skinChestBase.PurchasableItem;
    /// <summary>
    /// The market id wins when it is nonzero; for example, market id 0 and bank id 5 give 5.
    /// </summary>
    public int ChestId => _marketId != 0 ? _marketId : _bankId;
    public bool IsFree => _skinChestBase != null ? _skinChestBase.IsFree : false;
    public SkinChestLibrary.ChestType Type => _chestType;

    private void Start()
    {
        _idleCoroutine = StartCoroutine(IdleAnimEnumerator());
    }

    public void Load(SkinChestsWindow skinChestsWindow)
    {
        // If the base fails to load, nothing else is set, so _skinChestsWindow stays null and the
        // stored start position and scale keep their defaults.
        if(!_skinChestBase.Load(_marketId, _bankId))
        {
            return;
        }

        _skinChestBase.Initialize();
        _skinChestsWindow = skinChestsWindow;
        _buttonsCanvasGroup.alpha = 0;
        _startPosition = _chest.localPosition;
        _startScale = _chest.localScale;
    }

    public void AddListeners()
    {
        // Removing first keeps repeated calls, from Show's fade completion and from Reload, from
        // stacking duplicate handlers.
        RemoveListeners();
        _skinChestBase.AddListeners(OnBuy);
        _aboutBtn.onClick.AddListener(OnAbout);
    }

    public void RemoveListeners()
    {
        _skinChestBase.RemoveListeners();
        _aboutBtn.onClick.RemoveAllListeners();
    }

    public void OnBuy()
    {
        _skinChestsWindow.OnBuy(this);
    }

    public void AfterBuy()
    {
        // Only free chests update the stored time and switch the base to its free state; the
        // counter below is updated on every purchase, keyed the same way as ChestId.
        if (_skinChestBase.IsFree)
        {
            UserData.Instance.chestSkin.UpdateTime();
            _skinChestBase.SetFreeState();
        }

        UserData.Instance.chestSkin.UpdateCounter(_marketId != 0 ? _marketId : _bankId);

        LocationUI.UpdateReminders();
    }

    private void OnAbout()
    {
        _skinChestsWindow.OnAboutOpen();
        WindowsManager.Instance.ShowSkinChestAboutWindow(this, false, _skinChestsWindow.OnAboutClose);
    }

    private IEnumerator IdleAnimEnumerator()
    {
        while (true)
        {
            // Replays Idle after a random wait of 2 to 8 seconds; the loop ends only when the
            // coroutine is stopped.
            yield return new WaitForSeconds(Random.Range(2f, 8f));

            _animator.StopPlayback();
            _animator.Play("Idle");
        }
    }

    public void Show()
    {
        _buttonsCanvasGroup.DOFade(1, 0.25f).OnComplete(AddListeners);
        _animator.StopPlayback();
        _animator.Play("Idle");
    }

    public void Open(System.Action callback)
    {
        _chest.DOScale(_dropScale, 0.75f);
        // Each move keeps the chest's own z, so only x and y follow the targets; the callback runs
        // once the first move ends, as the second one starts.
        _chest.DOMove(new Vector3(_body.position.x, _body.position.y, _chest.position.z), 1, false).OnComplete(() =>
        {
            _chest.DOMove(new Vector3(_openedChestPoint.position.x, _openedChestPoint.position.y, _chest.position.z), 1.25f, false);
            _animator.Play("Open");

            callback?.Invoke();
        });

        // Stops the idle loop so it cannot restart Idle over the Open animation.
        if (_idleCoroutine != null)
            StopCoroutine(_idleCoroutine);
    }

    public void Hide(float time = 1)
    {
        // Kills running tweens so an unfinished Open move or scale does not fight the shrink.
        _chest.DOKill();
        _chest.DOScale(0, time);
    }

    public void Reload()
    {
        if (_idleCoroutine != null)
            StopCoroutine(_idleCoroutine);

        _chest.DOKill(false);

        // A visible chest shrinks for 0.25s, then jumps to its start position and grows for 0.25s;
        // a hidden one jumps at once and grows after a 0.25s delay, so both paths end after about
        // 0.5s.
        if (_chest.localScale != Vector3.zero)
        {
            _chest.DOScale(Vector3.zero, 0.25f).OnComplete(() =>
            {
                _chest.localPosition = _startPosition;
                _chest.DOScale(_startScale, 0.25f);
            });
        }
        else
        {
            _chest.localPosition = _startPosition;
            _chest.DOScale(_startScale, 0.25f).SetDelay(0.25f);
        }

        _animator.Play("Close");
        _skinChestBase.SetSkinNotSkinAvaibleState();
        AddListeners();

        _idleCoroutine = StartCoroutine(IdleAnimEnumerator());
    }

    private void OnDestroy()
    {
        if (_idleCoroutine != null)
            StopCoroutine(_idleCoroutine);
    }

    public List<DropData> CalculateDropDataForItem()
    {
        return _skinChestBase.CalculateDropDataForItem();
    }

    public string GetChestType() => _chestType.ToString();
}
