/*
 * Holds the objects loaded for a pet skin and applies them to a pet. The skin material and the
 * template object are found among those objects by the name "skin". Applying clones the template
 * and finds every child tagged "skin". Each such child is reparented under the pet's skin
 * transform at the matching path and registered with the pet, and what remains of the clone is
 * destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class PetSkinData
{
    public const string SKIN_TAG = "skin";
    public const string SKIN_CHILD_TAG = "skinChild";
    
    private Object[] _skinParts;
    private PetSkinLibItem _libItem;
    private Material _skinMaterial;
    private bool _skinMaterialDefined;
    private Transform _assets;
    private bool _assetsDefined;

    public PetSkinData(PetSkinLibItem libItem, Object[] skinParts)
    {
        _skinParts = skinParts;
        _libItem = libItem;
    }

    /// <summary>
    /// Looks up the material once and remembers the result, even null when no material named "skin"
    /// exists.
    /// </summary>
    public Material GetSkinMaterial()
    {
        if (!_skinMaterialDefined)
        {
            foreach (Object o in _skinParts)
            {
                if (o is Material && CheckName(o.name))
                {
                    _skinMaterial = (Material) o;
                    break;
                }
            }

            _skinMaterialDefined = true;
        }

        return _skinMaterial;
    }

    private bool CheckName(string name)
    {
        return name == SKIN_TAG;
    }

    public void ApplyAssetsToPet(PetController pet)
    {
        UpdateAssetsDefined();
        if (_assets)
        {
            // A clone is used so the template stays untouched; the tagged parts are moved out of
            // the clone before the rest of it is destroyed.
            Transform skinnedAssets = Object.Instantiate(_assets);
            // теперь нужно назначить все эти ассеты на бонус питомца
            Transform petModel = pet.SkinTransform;
            Dictionary<string, Transform> searchDictionary = new Dictionary<string, Transform>();
            // Keys are the path of each tagged part's parent relative to the clone root: a tagged
            // child of Head under Root gets "Root/Head/", and a tagged direct child of the clone
            // gets an empty key.
            FindBones(skinnedAssets, ref searchDictionary, string.Empty);

            foreach (var pair in searchDictionary)
            {
                Transform reference = petModel.Find(pair.Key);
                Transform partToAttach = pair.Value;
                // Passing false keeps the part's local position, rotation and scale relative to
                // its new parent.
                partToAttach.SetParent(reference, false);

                pet.AddSkinAssetPart(partToAttach);
            }

            Object.Destroy(skinnedAssets.gameObject);
        }
    }
    
    /// <summary>
    /// Same steps as the PetController overload, applied to a BoostPetBase.
    /// </summary>
    public void ApplyAssetsToPet(BoostPetBase pet)
    {
        UpdateAssetsDefined();
        if (_assets)
        {
            Transform skinnedAssets = Object.Instantiate(_assets);
            // теперь нужно назначить все эти ассеты на бонус питомца
            Transform petModel = pet.SkinTransform;
            Dictionary<string, Transform> searchDictionary = new Dictionary<string, Transform>();
            FindBones(skinnedAssets, ref searchDictionary, string.Empty);

            foreach (var pair in searchDictionary)
            {
                Transform reference = petModel.Find(pair.Key);
                Transform partToAttach = pair.Value;
                partToAttach.SetParent(reference, false);

                pet.AddSkinAssetPart(partToAttach);
            }

            Object.Destroy(skinnedAssets.gameObject);
        }
    }

    /// <summary>
    /// Unlike the material lookup, the flag is set only when a template is found, so a missing one
    /// is searched for again on each call. Only the first GameObject named "skin" is examined.
    /// </summary>
    private void UpdateAssetsDefined()
    {
        if (!_assetsDefined)
        {
            foreach (Object o in _skinParts)
            {
                if (o is GameObject && CheckName(o.name))
                {
                    Transform t = ((GameObject)o).GetComponent<Transform>();
                    if (t)
                    {
                        _assetsDefined = true;
                        _assets = t;
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Tagged children are recorded without searching inside them, while other children are
    /// searched recursively. Two tagged children under the same parent produce the same key, and
    /// Dictionary.Add throws on the second.
    /// </summary>
    private void FindBones(Transform t, ref Dictionary<string, Transform> dict, string path)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            Transform child = t.GetChild(i);
            if (child.CompareTag(SKIN_TAG))
            {
                dict.Add(path, child);
            }
            else
            {
                if (child.childCount > 0)
                {
                    FindBones(child, ref dict, path + child.name + "/");
                }
            }
        }
    }

    public PetSkinLibItem LibItem
    {
        get
        {
            return _libItem;
        }
    }
}
