/*
 * Fills a bank entry for an item set: it shows the set title, picks the set artwork and a particle
 * object by the item's order, and fills boost slots from the drop data. On show, the entry slides
 * into place after the given delay, and ShowCompleteDrop turns the chosen particles off again.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewBankSetItem : NewBankWindowItem
{
    #region FIELDS
    [SerializeField] private TMP_Text _tmpTitle;
    [SerializeField] private Transform _boostBlock;
    [SerializeField] private Transform _diamondsBlock;
    [SerializeField] private Sprite[] _setImages;
    [SerializeField] private Image _setImage;

    private const int FIRST_ITEM_ORDER = 7;
    private GameObject _currentParticles;
    #endregion


    #region HOOKS
    public override void Load(BankLibItem lib, string priceWithLocalize, decimal price, Action<string> callback, NewBankWindow bankWindow, Sprite socialImage = null)
    {
        base.Load(lib, priceWithLocalize, price, callback, bankWindow, socialImage);
        _tmpTitle.text = lib.title;

        // Set orders start at 7, so order 9 gives index 2. That selects _setImages[2] and the
        // third child of the diamonds block, so orders below 7 or beyond either collection are out
        // of range.
        var index = _lib.order - FIRST_ITEM_ORDER;
        LoadMainImage(index);
        LoadBoosts();
    }
    #endregion


    #region METHODS
    private void LoadBoosts()
    {
        // Boosts fill the slots by position starting at child 0 for each drop entry. A later entry
        // therefore overwrites the slots of an earlier one, and the block needs at least as many
        // children as the largest boost array.
        foreach (var data in _lib.drop)
        {
            for (int i = 0; i < data.GetBoosts().Length; i++)
            {
                var block = _boostBlock.GetChild(i);
                block.gameObject.SetActive(true);
                block.GetComponentInChildren<Image>().sprite = Resources.Load<Sprite>("Pictures/Boosts/boost_" + data.GetBoosts()[i].boostID);
                block.GetComponentInChildren<TMP_Text>().text = $"x{data.GetBoosts()[i].count}";
            }
        }
    }


    private void LoadMainImage(int index)
    {
        _setImage.sprite = _setImages[index];
        _currentParticles = _diamondsBlock.GetChild(index).gameObject;
        _currentParticles.SetActive(true);

        // Index 5 and up, meaning order 12 or higher, gets its artwork enlarged to 1.3.
        if (index >= 5)
        {
            _setImage.rectTransform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
        }
    }


    public override void Show(float dt)
    {
        base.Show(dt);

        var seq = DOTween.Sequence();
        // Inserting at dt delays the slide by dt seconds. The tween then moves the entry to y 0
        // over 0.5 s with OutBack overshoot 2.
        seq.Insert(dt, GetComponent<RectTransform>().DOAnchorPosY(0f, 0.5f)
                    .SetEase(Ease.OutBack, 2f));
    }


    public override void ShowCompleteDrop()
    {
        // This relies on Load having run first, since _currentParticles is set only in
        // LoadMainImage.
        _currentParticles.SetActive(false);
    }
    #endregion
}
