/*
 * Hint content that lists the chests in which a pet skin can be found. Each Load overload sets the
 * localized title and asks SkinChestLibrary for chest types by rarity and skin id, by rarity only
 * or by skin id only. It then adds one 85×78 image per type to the layout group. Load does not
 * clear, so callers call Clear first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PetPanelNS
{
	public class ItemInfo : MonoBehaviour
	{
		[SerializeField]
		private Text _title;
		[SerializeField]
		private RectTransform _layoutGroup;
		[SerializeField]
		private Sprite[] _sprites;

		private List<Image> _images = new List<Image>();

		public void Load(PetSkinLibrary.Rarity rarity, int skinId)
		{
			_title.text = Localization.Instance.locale.windows.petSkin.canFindIn;
			
			var chestTypes = SkinChestLibrary.Instance.GetChestTypes(rarity, skinId);

			foreach (var cType in chestTypes)
			{
				// Chest type values start at 1, so type 1 uses _sprites[0], and _sprites needs a
				// sprite for every type returned.
				CreateImage((int)cType - 1);
			}
		}

		public void Load(PetSkinLibrary.Rarity rarity)
		{
			_title.text = Localization.Instance.locale.windows.petSkin.canFindIn;
			
			var chestTypes = SkinChestLibrary.Instance.GetChestTypesForSkinRarity(rarity);

			foreach (var cType in chestTypes)
			{
				CreateImage((int)cType - 1);
			}
		}

		public void Load(int skinId)
		{
			_title.text = Localization.Instance.locale.windows.petSkin.canFindIn;
			
			var chestTypes = SkinChestLibrary.Instance.GetChestTypesForSkin(skinId);

			foreach (var cType in chestTypes)
			{
				CreateImage((int)cType - 1);
			}
		}

		private void CreateImage(int spriteIndex)
		{
			GameObject imageGO = new GameObject("image", typeof(RectTransform), typeof(Image));
			imageGO.transform.SetParent(_layoutGroup, false);

			var image = imageGO.GetComponent<Image>();
			var rect = imageGO.GetComponent<RectTransform>();

			rect.sizeDelta = new Vector2(85, 78);
			image.sprite = _sprites[spriteIndex];

			_images.Add(image);
		}

		public void Clear()
		{
			foreach (var image in _images)
			{
				// Detached before Destroy, which takes effect at the end of the frame, so the
				// layout stops counting the image at once.
				image.transform.SetParent(null);
				Destroy(image.gameObject);
			}
			_images.Clear();
		}
	}
}
