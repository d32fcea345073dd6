/*
 * One rarity slot in the chest-info window. It is hidden by Init, then turned on, labelled and
 * optionally marked sold by SetSkinsDropInfo. The window reads Setted so that each slot is filled
 * only once.
 */
using UnityEngine;
using TMPro;

public class SkinChestsAboutWindowSkinDropItem : MonoBehaviour
{
	[Header("Skins")]

	[SerializeField] private TMP_Text _skinText;
	[SerializeField] private GameObject _soldHider;
	[SerializeField] private TMP_Text _soldText;
	[SerializeField] private PetSkinLibrary.Rarity _skinRarity;

	private System.Action _onClose;

	public PetSkinLibrary.Rarity SkinRarity { get => _skinRarity; }
	/// <summary>
	/// Becomes true on the first SetSkinsDropInfo call and is never cleared here.
	/// </summary>
	public bool Setted { get; private set; }

	public void Init()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Rarities that are not listed in the switch keep whatever text the label already has. When
	/// isSold is true, the sold overlay is shown on top.
	/// </summary>
	public void SetSkinsDropInfo(bool isSold = false)
	{
		Setted = true;
		gameObject.SetActive(true);

		switch (_skinRarity)
		{
			case PetSkinLibrary.Rarity.Simple:
				_skinText.text = Localization.Instance.locale.windows.skinChestAbout.simpleSkin;
				break;
			case PetSkinLibrary.Rarity.Rare:
				_skinText.text = Localization.Instance.locale.windows.skinChestAbout.rareSkin;
				break;
			case PetSkinLibrary.Rarity.Great:
				_skinText.text = Localization.Instance.locale.windows.skinChestAbout.greatSkin;
				break;
			case PetSkinLibrary.Rarity.HalloweenEvent:
			case PetSkinLibrary.Rarity.HalloweenChest:
				_skinText.text = Localization.Instance.locale.windows.skinChestAbout.specialSkin;
				break;
		}

		if (isSold)
		{
			_soldText.text = Localization.Instance.locale.windows.skinChestAbout.sold;
			_soldHider.gameObject.SetActive(true);
		}
	}

	public void HideSkinText()
	{
		_skinText.gameObject.SetActive(false);
	}
}
