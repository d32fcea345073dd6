/*
 * Shows the money box offer in the location while the user's offer data is active. Load picks a
 * fill level, positions the hint, starts the offer timer and makes the object tappable. When the
 * timer ends it calls Hide, which fades sprites and texts over one second, lets particles finish,
 * logs the outcome and switches the object off seven seconds later. A tap on the main object opens
 * the offer window unless the offer is hidden or the UI is locked.
 */
using DG.Tweening;
using SuperScrollView;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using static SettingsLibrary;

public class MoneyBoxOfferLocation : MonoBehaviour
{
    [SerializeField]
    private GameObject _main;
    [SerializeField]
    private List<GameObject> _levels;
    [SerializeField]
    private OfferTimer _timer;
    [SerializeField]
    private Transform _hint;
    [SerializeField]
    private TMP_Text _timerText;
    [SerializeField]
    private TMP_Text _fullText;

    private WaitForSeconds _waitForSeconds5 = new WaitForSeconds(5f);

    private bool _interactable;

    private Coroutine _coroutineFull;

    private void Awake()
    {
        LocationInputManager.OnLocationTap += OnTapDone;
    }

    public void Load()
    {
        MoneyBoxOfferData moneyBoxOfferData = UserData.Instance.moneyBoxOffer;

        if (!moneyBoxOfferData.IsActive)
        {
            return;
        }

        Debug.LogWarning("Localization.Instance.locale.windows.moneyBoxOffer.hintFull: " + Localization.Instance.locale.windows.moneyBoxOffer.hintFull);

        _fullText.text = Localization.Instance.locale.windows.moneyBoxOffer.hintFull;

        // Level is 0 by default, 1 when few and 2 when full, and full is checked first. The level
        // indexes _levels, so that list needs at least three entries.
        int level = 0;

        Vector3 hintPos = new Vector3(-0.45f, 1.14f, 0);

        if (moneyBoxOfferData.IsFull)
        {
            level = 2;
            hintPos = new Vector3(-0.35f, 1.5f, 0);
            _coroutineFull = StartCoroutine(ShowFullEnumerator());
        }
        else if (moneyBoxOfferData.IsFew)
        {
            level = 1;
            hintPos = new Vector3(-0.45f, 1.4f, 0);
        }

        _hint.transform.localPosition = hintPos;
        _levels[level].SetActive(true);

        _main.SetActive(true);
        _interactable = true;
        // Hide is passed as the timer's end callback.
        _timer.Load(UserData.Instance.moneyBoxOffer, Hide);
        _timer.Show();
    }

    public void Hide()
    {
        _interactable = false;

        var renderers = transform.GetComponentsInChildren<SpriteRenderer>(true);
        var seq = DOTween.Sequence();
        foreach (var r in renderers)
        {
            // Every fade is inserted at time zero, so they all run together.
            seq.Insert(0f, r.DOFade(0, 1.0f));
        }

        StopParticles();

        // Stops the full-text alternation so it cannot fade texts back in during the hide.
        if(_coroutineFull!=null)
        {
            StopCoroutine(_coroutineFull);
        }

        var textMeshes = transform.GetComponentsInChildren<TextMeshPro>(true);
        foreach (var t in textMeshes)
        {
            t.DOFade(0, 1.0f);
        }

        LogManager.Instance.Table.AddPig(UserData.Instance.moneyBoxOffer.Purchased ? "buy" : "delete", true, 0);
        UserData.Instance.moneyBoxOffer.WasActiveLastSession = false;
        StartCoroutine(DeactivateEnumerator());
    }

    private IEnumerator DeactivateEnumerator()
    {
        yield return new WaitForSeconds(7f);
        _main.SetActive(false);
    }

    private void StopParticles()
    {
        var particles = transform.GetComponentsInChildren<ParticleSystem>(true);

        foreach (var p in particles)
        {
            var main = p.main;
            // With looping off, each system finishes its current cycle instead of stopping at
            // once.
            main.loop = false;
        }
    }

    protected void OnTapDone(GameObject tappedObject)
    {
        if(!_interactable)
        {
            return;
        }

        if (InputUtility.IsUILocked)
        {
            return;
        }

        if (tappedObject == _main)
        {
            TapHandler();
            return;
        }
    }

    public virtual void TapHandler()
    {
        WindowsManager.Instance.ShowMoneyBoxOfferWindow(null, true, "moneybox");
    }

    /// <summary>
    /// Alternates every five seconds: the timer text fades out and then the full hint fades in, and
    /// five seconds later the reverse happens. Each fade takes one second.
    /// </summary>
    private IEnumerator ShowFullEnumerator()
    {
        while (true)
        {
            _timerText.DOFade(0, 1.0f).OnComplete(() => { _fullText.DOFade(1, 1.0f); });
            yield return _waitForSeconds5;
            _fullText.DOFade(0, 1.0f).OnComplete(() => { _timerText.DOFade(1, 1.0f); });
            yield return _waitForSeconds5;
        }
    }

    private void OnDestroy()
    {
        LocationInputManager.OnLocationTap -= OnTapDone;
    }
}
