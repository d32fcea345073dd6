/*
 * Fills a pet info block with localized captions, a fruit picture chosen by the pet's color id, an
 * animation's description and a row of boost icons. The icons come from the animations the library
 * links to a pet. ShowCapabilities rebuilds that row on every call, clearing the old icons first
 * and loading the icon prefab from Resources only on first use.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PetInfoBlockController : MonoBehaviour
{
    #region Private fields
    /// <summary>
    /// Loaded on the first ShowCapabilities call and reused for every boost icon after that.
    /// </summary>
    private GameObject _boostItemPrefab;
    #endregion

    #region Public fields
    public Transform petCapabilitiesBlock;
    public Image fruitImage;
    public Text description;

    public Text petLikes;
    public Text petCapabilities;
    #endregion

    #region Public methods

    public void ShowDescription(int animId)
    {
        AnimationLibItem animLibItem = AnimationLibrary.Instance.GetItem(animId);
        ShowDescription(animLibItem);
    }

    public void ShowDescription(AnimationLibItem libItem)
    {
        // A missing library item leaves the previous description text unchanged.
        if (libItem == null)
        {
            return;
        }

        description.text = libItem.description;
    }

    public void ShowInfo(int petId)
    {
        SetTexts();
        int fruitId = PetLibrary.Instance.GetPetColor(petId);
        SetFruit(fruitId);
    }

    public void ShowCapabilities(int petId, int animId)
    {
        ClearCapabilities();

        if (_boostItemPrefab == null)
        {
            _boostItemPrefab = Resources.Load("UI/uiBoostItem") as GameObject;
        }

        // Null from the library means no boosts, and the block stays empty after the clear above.
        List<int> animIds = AnimationLibrary.Instance.GetAnimIdsForPet(petId, animId);

        if (animIds == null)
        {
            return;
        }

        for (var i = 0; i < animIds.Count; i++)
        {
            AnimationLibItem animLibItem = AnimationLibrary.Instance.GetItem(animIds[i]);
            CreateAnimBoosts(animLibItem);
        }
    }

    public void ClearCapabilities()
    {
        if(petCapabilitiesBlock == null)
            return;

        foreach (Transform child in petCapabilitiesBlock)
        {
            // Unity defers Destroy to the end of the frame, so removing children while iterating
            // is possible, and the old icons still count as children until then.
            GameObject.Destroy(child.gameObject);
        }
    }

    #endregion

    #region Creation methods

    private void CreateAnimBoosts(AnimationLibItem libItem)
    {
        if (libItem == null)
        {
            return;
        }

        // An item with no boosts adds nothing. Each boost entry becomes one icon, so a repeated id
        // gives a repeated icon.
        if (libItem.boosts == null || libItem.boosts.Length == 0)
        {
            return;
        }

        foreach (var boost in libItem.boosts)
        {
            AddBoostItem(boost.id);
        }
    }

    private void AddBoostItem(int boostId)
    {
        // The sprite path is built from the id: boost id 7 loads "Pictures/Boosts/boost_7".
        Sprite boostSprite = Resources.Load<Sprite>("Pictures/Boosts/boost_" + boostId);

        GameObject boostObj = GameObject.Instantiate(_boostItemPrefab);
        Image boostImage = boostObj.GetComponent<Image>();
        boostImage.overrideSprite = boostSprite;

        ImageAspectController imageAspect = boostImage.GetComponent<ImageAspectController>();
        imageAspect.Setup();

        // Passing false keeps the prefab's local layout values instead of preserving its world
        // position under the new parent.
        boostObj.transform.SetParent(petCapabilitiesBlock, false);
    }

    #endregion

    #region Private methods

    private void SetTexts()
    {
        petLikes.text = Localization.Instance.locale.windows.pets.likes;
        petCapabilities.text = Localization.Instance.locale.windows.pets.capabilities;
    }

    private void SetFruit(int id)
    {
        // For fruit id 3 the path is "Pictures/Conditions/cond_10_3". If no sprite exists there,
        // the image keeps what it had and Setup is not called.
        string path = "Pictures/Conditions/cond_10_" + id;

        Sprite spriteFruit = Resources.Load<Sprite>(path);

        if (spriteFruit == null)
        {
            return;
        }

        fruitImage.overrideSprite = spriteFruit;

        ImageAspectController imageAspect = fruitImage.GetComponent<ImageAspectController>();
        imageAspect.Setup();
    }

    #endregion
}
