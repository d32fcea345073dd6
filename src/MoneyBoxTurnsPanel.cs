/*
 * Animates crystal bubbles flying into a money box and keeps its on-screen crystal count. For each
 * bubble, callers enqueue a value with AddInQueueOfTextBag and then call
 * CreateCrystalFromCondition. When that bubble lands, UpdateCount dequeues one value, scales it by
 * the pig multiplier and refreshes the text. A coroutine pulses the box and plays a pooled hit
 * effect just after each landing. The running count starts from saved user data in Start and
 * afterwards changes only through the queue.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

using QuickPool;

using TMPro;

using UnityEngine;
using UnityEngine.UI;


public class MoneyBoxTurnsPanel : MonoBehaviour
{
    [SerializeField] private CanvasGroup _countGroup;
    [SerializeField] private RectTransform _crystalPointOutside; //point where crystal notification jump
    [SerializeField] private RectTransform _crystalPointInside; //point where collected crystal notification fly
    [SerializeField] private TMP_Text _countText; //text with collected crystal count
    [SerializeField] private RectTransform _backPart;
    [SerializeField] private RectTransform _crystalParent;
    [SerializeField] private RectTransform _frontPart;

    private int _currentCount;
    private Tweener _fadeTweener;

    private Vector3 _defaultScale;
    private Vector3 _hitScale;
    private Sequence _hitSequence;

    /// <summary>
    /// Holds one entry per pending bubble; an empty queue makes UpdateCount return without changes,
    /// so a bubble launched without an entry adds nothing.
    /// </summary>
    Queue<int> queueOfTextIterator = new Queue<int>();
    private WaitForSeconds _waitForSecond = new WaitForSeconds(1f);


    private void Start()
    {
        _defaultScale = transform.localScale;
        // The pulse target is 10% above this panel's starting scale and is applied to the front
        // and back parts.
        _hitScale = _defaultScale * 1.1f;
        _currentCount = UserData.Instance.moneyBoxOffer.CrystalCount;
    }

    public void ShowCrystalText()
    {
        var limit = UserData.Instance.moneyBoxOffer.GetMaxCrystalLimit();

        // At or above the cap, the text fades out over 0.5 s, shows the cap value and fades back
        // in over 0.5 s; below it, the raw count is shown at once.
        if (_currentCount >= limit)
        {
            _countText.DOFade(0f, 0.5f).OnComplete(() =>
            {
                _countText.text = limit.ToString();
                _countText.DOFade(1f, 0.5f);
            });
        }
        else
        {
            _countText.text = _currentCount.ToString();
        }
    }

    public void UpdateCount() //use this with time to time counter update
    {
        if (queueOfTextIterator.Count == 0)
            return;

        // Example: a dequeued 2 with multiplier 3 adds 6 to the count.
        _currentCount += queueOfTextIterator.Dequeue() * UserData.Instance.moneyBoxOffer.OfferItem.GetPigData().multiplier;
        var limit = UserData.Instance.moneyBoxOffer.GetMaxCrystalLimit();
        _countText.text = _currentCount >= limit
            ? Localization.Instance.locale.windows.moneyBoxOffer.onLevelFull
            : _currentCount.ToString();

        // The fade-in tween is created only once; later calls keep the stored tweener and do not
        // fade again.
        _fadeTweener ??= _countGroup.DOFade(1f, 0.5f);
    }

    public void AddInQueueOfTextBag(int val = 1)
    {
        queueOfTextIterator.Enqueue(val);
    }

    public void CreateCrystalFromCondition(Vector3 worldPosition, int rangeMax = 1, float duration = 0.5f,
        Action<int, int> onComplete = null, int i = 0, int j = 0)
    {
        //instantiating
        var bubble = PFPoolManager.Instance.Spawn("bubbleForBag", false);
        bubble.transform.SetParent(_crystalParent);
        bubble.transform.SetAsFirstSibling();
        bubble.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
        bubble.transform.position = worldPosition;

        // With the default duration of 0.5: scale-up runs 0–0.2 s, the jump 0.2–0.6 s and the
        // fly-in 0.5–0.6 s, and the hit pulse starts at 0.55 s.
        var seq = DOTween.Sequence();

        seq.Insert(0, bubble.transform.DOScale(new Vector3(0.6f, 0.6f, 0.6f), 0.2f));
        seq.Insert(0.2f, bubble.transform.DOJump(_crystalPointOutside.position, 125f, 1, duration * 0.8f, false).SetEase(Ease.Linear));
        StartCoroutine(HitEffectEnumerator(duration + 0.05f));

        seq.Insert(duration, bubble.transform.DOMove(_crystalPointInside.position, duration * 0.2f)
            .SetEase(Ease.OutSine).OnComplete(() =>
            {
                seq.Complete();
                // The bubble is reset to its spawn scale and full alpha before despawning, so the
                // pooled instance comes back in that state.
                bubble.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
                bubble.transform.GetComponent<CanvasGroup>().alpha = 1;
                UpdateCount(); //we should update count of crystals in _countText.text
                bubble.Despawn();
                onComplete?.Invoke(i, j);
                AudioManager.Instance.PlaySound("crystalCount", false, 0.05f);
            }));
    }

    private IEnumerator HitEffectEnumerator(float idle)
    {
        yield return new WaitForSeconds(idle);

        var hitEffect = PFPoolManager.Instance.Spawn("MoneyBoxHitEffect", false);
        hitEffect.transform.position = transform.position;

        var hitParticleSystems = hitEffect.GetComponentsInChildren<ParticleSystem>();
        foreach (var particles in hitParticleSystems)
        {
            // Calling Stop before Play restarts pooled particles from the beginning, even if they
            // were still playing.
            particles.Stop();
            particles.Play();
        }

        // Killing the previous pulse lets rapid landings restart it instead of stacking scale
        // tweens.
        if (_hitSequence != null)
            _hitSequence.Kill();

        _hitSequence = DOTween.Sequence();

        _hitSequence.Insert(0, _frontPart.DOScale(_hitScale, 0.06f));
        _hitSequence.Insert(0.06f, _frontPart.DOScale(_defaultScale, 0.05f));
        _hitSequence.Insert(0, _backPart.DOScale(_hitScale, 0.06f));
        _hitSequence.Insert(0.06f, _backPart.DOScale(_defaultScale, 0.05f));

        _hitSequence.Play();
        // The effect returns to the pool one second after the pulse starts.
        yield return _waitForSecond;
        hitEffect.Despawn();
    }
}
