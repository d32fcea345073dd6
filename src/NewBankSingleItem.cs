/*
 * Fills a bank entry for a single diamond pack by turning on the diamond child that matches the
 * item's order and keeping its Animator. On show, the entry slides in after a delay while
 * coroutines play the "idle" animation once and then at random intervals. A click plays "click"
 * before the base click handling.
 */
using System;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewBankSingleItem : NewBankWindowItem
{
    #region FIELDS
    [SerializeField] private Transform diamondsTransform;

    private Animator _anim;
    private const int FIRST_ITEM_ORDER = 1; 
    #endregion


    #region HOOKS
    public override void Load(BankLibItem lib, string priceWithLocalize, decimal price, Action<string> callback, NewBankWindow bankWindow, Sprite socialImage = null)
    {
        base.Load(lib, priceWithLocalize, price, callback, bankWindow, socialImage);
        LoadDiamonds();
    }
    #endregion


    #region METHODS
    private void LoadDiamonds()
    {
        // Single items start at order 1, so order 1 uses child 0 and order 4 uses child 3.
        var diamondsItem = diamondsTransform.GetChild(_lib.order - FIRST_ITEM_ORDER);
        diamondsItem.gameObject.SetActive(true);
        _anim = diamondsItem.GetComponent<Animator>();
    }


    public override void Show(float dt)
    {
        base.Show(dt);
        // PlayIdle fires once after 1.2 s. PlayIdleCoroutine fires after a random 3 to 10 s and
        // then starts a new copy of itself, so idle repeats for as long as the object runs
        // coroutines.
        StartCoroutine(PlayIdle());
        StartCoroutine(PlayIdleCoroutine());

        var seq = DOTween.Sequence();
        seq.Insert(dt, GetComponent<RectTransform>().DOAnchorPosY(0f, 0.5f)
                    .SetEase(Ease.OutBack, overshoot: 2f));
    }


    private IEnumerator PlayIdle()
    {
        yield return new WaitForSeconds(1.2f);
        if (_anim != null)
        {
            _anim.Play("idle");
        }
    }


    private IEnumerator PlayIdleCoroutine()
    {
        //чтоб сначала отыграла крутая анимация появления все убирал в корутины
        if (_anim == null)
        {
            // Without an Animator, the repeating loop never starts.
            yield break;
        }

        yield return new WaitForSeconds(UnityEngine.Random.Range(3f, 10f));
        _anim.Play("idle");
        StartCoroutine(PlayIdleCoroutine());
    }


    protected override void OnClick()
    {
        if (_anim != null)
        {
            // The click animation starts before the base handler, so it plays even if that handler
            // closes or changes the window.
            _anim.Play("click");
        }

        base.OnClick();
    }
    #endregion
}
