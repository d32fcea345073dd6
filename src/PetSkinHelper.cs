/*
 * Loads pet skin assets and preview textures, either from bundled Resources or through DLCManager
 * downloads, and answers ownership questions about skins against UserData. Every load result is
 * delivered through a callback, whether the data comes from Resources at once or from a download
 * later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public class PetSkinHelper
{
	public static void GetPetSkin(PetSkinLibItem skin, Action<PetSkinData> callback)
	{
		Action<Object[]> callbackResources = delegate(Object[] o)
		{
			PetSkinData v = new PetSkinData(skin, o);
			callback(v);
		};
		
		if (skin == null)
		{
			// A null skin still produces a PetSkinData, built from an empty asset array.
			callbackResources(new Object[0]);
			return;
		}
		
		if (skin.IsLocal())
		{
			callbackResources(Resources.LoadAll(string.Concat("PetSkins/", skin.id)));
			return;
		}
		
		DLCManager.DownloadAssetBundle(skin.id, skin.GetLink(), 0, callbackResources, null);
	}

	public static void GetPreviews(int petId, Action<Dictionary<int,Texture2D>> callback)
	{
		Dictionary<int, Texture2D> result = new Dictionary<int, Texture2D>();

		var list = PetSkinLibrary.Instance.GetItems().FindAll(o => o.pet == petId);
		var loadCount = list.Count;
		// Counts down one per finished preview and fires the callback once, when the last preview
		// arrives.
		var onLoadDone = new Action(() =>
		{
			loadCount--;
			if (loadCount == 0)
			{
				callback(result);
			}
		});

		foreach (var skin in list)
		{
			if (skin.pet != petId)
				continue;

			LoadPreview(skin, result, onLoadDone);
		}
	}

	private static void LoadPreview(PetSkinLibItem libItem, Dictionary<int, Texture2D> result, Action onLoadDone)
	{
		// Local previews load at once, while remote ones arrive later, so result can be filled in
		// any order.
		if (libItem.isLocal)
		{
			var tex = Resources.Load<Texture2D>("PetSkins/" + libItem.id + "/preview");
			result.Add(libItem.id, tex);
			onLoadDone();
		}
		else
		{
			DLCManager.DownloadAssetBundle(libItem.id, libItem.asset, 0, "preview.png",
				o =>
				{
					result.Add(libItem.id, (Texture2D) o);
					onLoadDone();
				});
		}
	}

	public static int GetDefaultSkinID(int petID)
	{
		var petSkins = PetSkinLibrary.Instance.GetItems();
		foreach (var petSkin in petSkins)
		{
			if (petSkin.pet == petID && petSkin.isDefault)
			{
				// Side effect: the found default skin is added to the user's skins before its id
				// is returned; 0 means no default exists.
				UserData.Instance.petSkin.AddSkin(petSkin.id);
				return petSkin.id;
			}
		}

		return 0;
	}

	/// <summary>
	/// Rarity.None checks every rarity. Skins of pets the user does not own are skipped, so with no
	/// owned pets the result is true.
	/// </summary>
	public static bool IsAllDroppedByRarity(PetSkinLibrary.Rarity rarity = PetSkinLibrary.Rarity.None)
	{
		var owned = UserData.Instance.pets.GetAllEnabled();
		
		var skins = PetSkinLibrary.Instance.GetItems();
		foreach (var skin in skins)
		{
			
			// ONLY SPECIFIC RARITY
			if( rarity != PetSkinLibrary.Rarity.None && skin.Rarity != rarity )
				continue;
			
			
			// Do we have pet of such skin
			if( owned.IndexOf(skin.pet) < 0 )
				continue;
			
			if (UserData.Instance.petSkin.IsAquired(skin.id))
				continue;

			// we HAVEN't acquired this skin!
			return false;
		}
		return true;
	}

	public static bool IsSkinDropped(PetSkinLibItem skinLibItem)
	{
		var owned = UserData.Instance.pets.GetAllEnabled();

		// Do we have pet of such skin
		if (owned.IndexOf(skinLibItem.pet) < 0)
			return true;

		if (UserData.Instance.petSkin.IsAquired(skinLibItem.id))
			return true;

		// we HAVEN't this skin!
		return false;
	}
}
