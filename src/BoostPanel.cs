/*
 * Builds a column of boost buttons for a level, slides them in and out with DOTween sequences, and
 * flies crystals into a bag whose counter and visible crystal pile it updates. Load registers the
 * panel with the level's boost manager and creates one item per boost, 200 units apart. It also
 * subscribes to boost-count changes and to turn events that toggle button interactivity; Clear
 * removes those handlers and slides the items out before destroying them. Super levels create no
 * items and only slide the bag in. Amounts queued with AddInQueueOfTextBag are added to the shown
 * total one per finished bubble flight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using QuickPool;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.PlayerLoop;
using TMPro;
using Random = UnityEngine.Random;

public class BoostPanel : MonoBehaviour
{
    [SerializeField] GameObject _prefab;
    [SerializeField] GameObject bag;
    [SerializeField] GameObject bagTop;
    [SerializeField] Transform bagChild;
    [SerializeField] TMP_Text colCrystalBag;
    /// <summary>
    /// Crystal objects placed in the bag beforehand; EnableCrystalInBag activates inactive ones in
    /// list order so the bag appears to fill.
    /// </summary>
    [SerializeField] List<GameObject> crystalsInBag;

    /// <summary>
    /// Slide-in and slide-out sequences; ShowUI and HideUI kill both first, so a new call replaces
    /// a half-run animation instead of running alongside it.
    /// </summary>
    Sequence _showUiSequence;
    Sequence _uiSequence;
    /// <summary>
    /// Crystal total shown in colCrystalBag: raised by dequeued amounts in
    /// CreateCrystalFromCondition, overwritten by CreateCrystalFromField and reset to 0 by Clear.
    /// </summary>
    private int colInBagText;

    private Vector3 _initialPosition;

    readonly List<BoostPanelItem> _boosts = new List<BoostPanelItem>();
    private LevelData _levelData;
    private RectTransform _rectTransform;

    public RectTransform RectTransform
    {
        get { return _rectTransform; }
    }

    public bool BoostUsingNow { get; set; }

    private IphoneXResposition _iphoneXReposition;

    void Awake()
    {
        // Captured in Awake so InitialPosition reports the position the panel had before any later
        // move.
        _initialPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z);
        _rectTransform = GetComponent<RectTransform>();
    }

    public void Init()
    {
    }

    public void Load(LevelData levelData, IphoneXResposition iphoneXReposition)
    {
        _iphoneXReposition = iphoneXReposition;
        _levelData = levelData;
        _levelData.boostManager.SetBoostPanel(this);
        // A super level slides the bag in and returns before any item or event handler is set up.
        if (levelData.LibItem.Type == "super")
        {
            OnLevelIsSuper();
            return;
        }

        if (levelData.LibItem.LevelBoostList == null)
        {
            return;
        }

        // Example: three boosts are placed at y = 315, 115 and -85, each starting at x = -300
        // until ShowUI slides it in.
        int anchoredPositionY = 315;
        foreach (BoostLibItem boost in levelData.LibItem.LevelBoostList)
        {
            BoostPanelItem boostPanelItem = Instantiate(_prefab).GetComponent<BoostPanelItem>();
            boostPanelItem.gameObject.name = "Boost " + boost.id;
            boostPanelItem.transform.SetParent(transform,false);
            boostPanelItem.GetComponent<RectTransform>().anchoredPosition = new Vector2(-300f, anchoredPositionY);
            boostPanelItem.Load(boost,this);
            _boosts.Add(boostPanelItem);
            anchoredPositionY -= 200;
        }

        // Clear removes these same handlers, so each Load should be matched by one Clear.
        UserData.Instance.boost.onBoostChange +=  UpdateBoosts;
        EndTurnManager.OnTurnEnd += EnableInput;
        EndTurnManager.OnSwapMade += DisableInput;
    }

    void OnLevelIsSuper()
    {
        bag.GetComponent<RectTransform>().DOAnchorPosX(_iphoneXReposition.leftPanelsOffsetForShowIphoneX, 0.3f);
    }

    void EnableInput()
    {
        // Unity reports destroyed components as null, so the check skips items whose objects are
        // gone.
        foreach (BoostPanelItem b in _boosts)
        {
            if (b != null)
                b.GetComponent<Button>().interactable = true;
        }
    }

    void DisableInput()
    {
        foreach (BoostPanelItem b in _boosts)
        {
            if (b != null)
                b.GetComponent<Button>().interactable = false;
        }
    }

    public List<BoostPanelItem> GetBoosts()
    {
        return _boosts;
    }

    /// <summary>
    /// Item k (counting only the items not skipped) starts at beginDelay + 0.1k and takes 0.5 s
    /// with an OutBack overshoot. Example with three items and no skipped boost: they start at 0.7,
    /// 0.8 and 0.9 s, and the sequence ends at 1.4 s. Input comes back when the sequence completes,
    /// and also when LevelScreen raises OnBoostsAnimDone.
    /// </summary>
    public Sequence ShowUI(int exceptBoost = -1)
    {
        if (_uiSequence != null) _uiSequence.Kill();
        if (_showUiSequence != null) _showUiSequence.Kill();

        // The default -1 skips no boost and waits 0.7 s; naming a boost leaves that item in place
        // and starts the others at once.
        float beginDelay = exceptBoost == -1 ? 0.7f : 0;
        _showUiSequence = DOTween.Sequence();
        float itemDelay = 0;
        foreach (BoostPanelItem item in _boosts)
        {
            if(item.Boost.id == exceptBoost)
                continue;
            
            _showUiSequence.Insert(beginDelay + itemDelay, item.GetComponent<RectTransform>().DOAnchorPosX(_iphoneXReposition.leftPanelsOffsetForShowIphoneX, 0.5f).SetEase(Ease.OutBack, 2));
            itemDelay += 0.1f;
        }
        LevelScreen.Instance.OnBoostsAnimDone += EnableInput;

        _showUiSequence.OnComplete(() =>
        {
            EnableInput();
        });
        return _showUiSequence;
    }

    /// <summary>
    /// Buttons are disabled before the slide, so no click lands mid-exit. Items move to -300 minus
    /// the offset, starting at 0.2 + 0.1k over 0.3 s. After the whole sequence, the bag moves to
    /// the offset (shown) or -450 (hidden), then actOnFinish runs; with no bag, actOnFinish is not
    /// called.
    /// </summary>
    public void HideUI(int exceptBoost = -1, bool needShowBag = false, Action actOnFinish = null)
    {
        if (_uiSequence != null) _uiSequence.Kill();
        if (_showUiSequence != null) _showUiSequence.Kill();
        _uiSequence = DOTween.Sequence();
        float itemDelay = 0;
        foreach (BoostPanelItem item in _boosts)
        {
            if(item.Boost.id == exceptBoost)
                continue;
            item.GetComponent<Button>().interactable = false;


            _uiSequence.Insert(0.2f + itemDelay, item.GetComponent<RectTransform>().DOAnchorPosX(-300 - _iphoneXReposition.leftPanelsOffsetForShowIphoneX, 0.3f));
            
            itemDelay += 0.1f;
        }
        
        _uiSequence.OnComplete(() =>
        {
            if (bag != null)
            {
                Sequence bagSequence = DOTween.Sequence();
                bagSequence.Insert(0.1f, bag.GetComponent<RectTransform>().DOAnchorPosX(needShowBag ? _iphoneXReposition.leftPanelsOffsetForShowIphoneX : -450, 0.3f))
                    .OnComplete(() =>
                    {
                        if (actOnFinish != null)
                        {
                            actOnFinish();
                        }
                    });
            }
        });
    }


    /// <summary>
    /// Each amount is consumed by the next completed flight in CreateCrystalFromCondition; a flight
    /// that finds the queue empty leaves the counter as it is.
    /// </summary>
    public void AddInQueueOfTextBag(int val = 1)
    {
        queueOfTextIterator.Enqueue(val);
    }
    
    
    private Queue<int> queueOfTextIterator = new Queue<int>();
    /// <summary>
    /// A pooled bubble grows from scale 0.0025 to 0.008 in 0.2 s, then arcs 100 units high to the
    /// bag top over duration. On landing it plays the bag's Put animation and may reveal crystals.
    /// It adds one queued amount to the total, returns to the pool and calls onComplete(i, j).
    /// </summary>
    public void CreateCrystalFromCondition(Vector3 worldPosition, int rangeMax = 1, float duration = 0.5f, Action<int, int> onComplete = null, int i = 0, int j = 0, bool needEnableCrystal = true)
    {
        GameObject bubble = PFPoolManager.Instance.Spawn("bubbleForBag",false);
        bubble.transform.SetParent(bagChild);
        bubble.transform.SetAsFirstSibling();
        bubble.transform.localScale = new Vector3(0.0025f,0.0025f,0.0025f);
        bubble.transform.position = worldPosition;
        
        Sequence s = DOTween.Sequence();
        s.Insert(0, bubble.transform.DOScale(new Vector3(0.008f,0.008f,0.008f), 0.2f));
        s.Insert(0.2f, bubble.transform.DOJump(bagTop.transform.position, 100f, 1 , duration).SetEase(Ease.Linear).OnComplete((() =>
        {
            bagChild.GetComponent<Animator>().Play("Put");
            if(needEnableCrystal)
                EnableCrystalInBag(rangeMax + 1);
            s.Complete();
            // Scale and alpha are reset before Despawn, so the next spawn of this pooled bubble
            // starts from the same state.
            bubble.transform.localScale = new Vector3(0.0025f,0.0025f,0.0025f);
            bubble.transform.GetComponent<CanvasGroup>().alpha = 1;
            if (queueOfTextIterator.Count > 0)
            {
                // Hard levels count each amount twice: a queued 3 adds 6.
                int forHard = 1;
                if (_levelData.LibItem.IsHardLevel)
                    forHard = 2;
                colInBagText += forHard * queueOfTextIterator.Dequeue();
                colCrystalBag.text = colInBagText.ToString();
                if (colInBagText >= LevelScreen.Instance.Level.TotalCrystalCount)
                {
                    // Invoke finds the method by its string name, so renaming
                    // CompleteLevelAfterFillBag stops this from running.
                    Invoke("CompleteLevelAfterFillBag",1);
                }
            }
            bubble.Despawn();
            if (onComplete != null)
            {
                onComplete(i, j);
            }
            AudioManager.Instance.PlaySound("crystalCount", false, 0.05f);
        })));
    }

    public void CreateCrystalFromField(GameObject fieldCrystal)
    {
        Sequence s = DOTween.Sequence();
        s.Insert(0, fieldCrystal.transform.DOJump(bagTop.transform.position, 100f, 1 , 0.7f).OnComplete((() =>
        {
            // The count is read from the field after landing, so the counter is set to the field's
            // own total rather than incremented. Example: CrystalsCollected 4 shows "4" and may
            // reveal 1 to 4 crystals.
            int totalCrystalCount = _levelData.field.CrystalsCollected;
            bagChild.GetComponent<Animator>().Play("Put");
            s.Complete();
            Destroy(fieldCrystal);
            fieldCrystal.SetActive(false);
            EnableCrystalInBag(totalCrystalCount + 1);
            AudioManager.Instance.PlaySound("crystalCount", false, 0.05f);
            colCrystalBag.text = totalCrystalCount.ToString();
            colInBagText = totalCrystalCount;
        })));
    }

    /// <summary>
    /// The last inactive crystal is held back until the total plus the next queued amount reaches
    /// the level total, so the bag looks full only at the end. Example: one left, total 8, next
    /// queued 1, level total 10 gives 9 &lt; 10, so nothing is shown.
    /// </summary>
    private void EnableCrystalInBag(int rangeMax)
    {
        List<GameObject> list = crystalsInBag.FindAll(o => o.activeSelf == false);
        if (list.Count == 0)
        {
            return;
        }

        if (list.Count == 1 && colInBagText + (queueOfTextIterator.Count > 0 ? queueOfTextIterator.Peek() : 0) < _levelData.TotalCrystalCount)
        {
            return;
        }
        // Reveals between 1 and rangeMax - 1 crystals; Unity returns 1 when both bounds are 1. The
        // loop stops early if the list runs out.
        int randomCountOfCrystalsToEnable = Random.Range(1,rangeMax);
        for (int i = 0; i < randomCountOfCrystalsToEnable; i++)
        {
            if (list.Count == 0)
            {
                return;
            }
            list[0].SetActive(true);
            list.RemoveAt(0);
        }
    }
    
    void CompleteLevelAfterFillBag()
    {
    }

    void OpenSuperLevelTurnsWindow()
    {
        WindowsManager.Instance.ShowSuperLevelTurnsWindow(LevelRoundFlow.Instance.ForceCompleteLevel);
    }

    /// <summary>
    /// Handler for onBoostChange: each item re-reads its own count.
    /// </summary>
    public void UpdateBoosts()
    {
        foreach (BoostPanelItem b in _boosts)
        {
            b.Refresh();
        }
    }

    public void Clear()
    {
        UserData.Instance.boost.onBoostChange -= UpdateBoosts;

        // Each item finishes sliding at 0.2 + itemDelay + 0.3 = 0.5 + itemDelay, the same moment its destroy delay
        // ends.
        Sequence s = DOTween.Sequence();
        float itemDelay = 0;

        if (bag != null)
        {
            // The bag leaves at once, while the items follow the staggered timing below.
            bag.GetComponent<RectTransform>().DOAnchorPosX(-450, 0.3f);
        }

        foreach (BoostPanelItem boost in _boosts)
        {
            s.Insert(0.2f + itemDelay, boost.GetComponent<RectTransform>().DOAnchorPosX(-300, 0.3f));
            StartCoroutine(DestroyBoost(boost, 0.5f + itemDelay));
            itemDelay += 0.1f;
        }

        // Emptying the list right away keeps later show, hide or input calls off the departing
        // items; the coroutines still hold them until they are destroyed.
        _boosts.Clear();
        EndTurnManager.OnTurnEnd -= EnableInput;
        EndTurnManager.OnSwapMade -= DisableInput;

        colCrystalBag.text = "0";
        colInBagText = 0;
    }

    IEnumerator DestroyBoost(BoostPanelItem item, float delay)
    {
        yield return new WaitForSeconds(delay);
        // Skips an item whose object was destroyed during the wait.
        if (item != null)
        {
            Destroy(item.gameObject);
            item.Clear();
        }
    }

    #region Getters

    /// <summary>
    /// The local position captured in Awake.
    /// </summary>
    public Vector3 InitialPosition
    {
        get { return _initialPosition; }
    }
    #endregion
}
