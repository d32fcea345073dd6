/*
 * Base for animated pets that can wear a skin; subclasses supply the idle loop and the dance.
 * TryApplyPetSkin fetches the data for the pet's saved skin. It then replaces the old skin parts
 * and material, notifies the caller, and changes the renderer's shader last.
 */
using QuickPool;
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class BoostPetBase : MonoBehaviour
{
    [SerializeField]
    protected SkinnedMeshRenderer _renderer;

    public Transform SkinTransform
    {
        get { return transform; }
    }

    private Transform _skinTransform;
    protected abstract void Start();
    protected abstract System.Collections.IEnumerator DoRandomAction();
    protected abstract Action GetNextAnimation();
    protected abstract void PlayNextAnimation();

    public abstract void PlayDance();

    /// <summary>
    /// Filled by skin data through AddSkinAssetPart, and destroyed on the next skin change so parts
    /// never pile up.
    /// </summary>
    private List<Transform> SkinParts = new List<Transform>();

    public void TryApplyPetSkin(int petId, Action<GameObject> onSkinApplied)
    {
        PetSkinLibItem skinItem = PetSkinLibrary.Instance.GetItem(UserData.Instance.pets.GetSkin(petId));
        PetSkinHelper.GetPetSkin(skinItem, (petSkinData) =>
        {
            SetPetSkin(petSkinData);
            onSkinApplied?.Invoke(gameObject);
            // Runs after the callback, on _renderer's current material.
            ChangeShader();
        });

    }

    public void AddSkinAssetPart(Transform part)
    {
        SkinParts.Add(part);
    }

    private void ChangeShader()
    {
        Shader shader = Shader.Find("Unlit/Transparent Cutout");
        _renderer.material.shader = shader;

    }

    private void SetPetSkin(PetSkinData data)
    {
        foreach (var item in SkinParts)
        {
            Destroy(item.gameObject);
        }
        SkinParts.Clear();
        // Copies the skin material so that changing the renderers leaves the source asset
        // untouched.
        var mat = new Material(data.GetSkinMaterial());
        if (mat)
        {
            SetMaterial(mat);
        }
        data.ApplyAssetsToPet(this);
    }

    private void SetMaterial(Material mat)
    {
        SkinnedMeshRenderer[] childRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (SkinnedMeshRenderer item in childRenderers)
        {
            // Children tagged "skin" or "skinChild" keep their own material; every other skinned
            // renderer, this object's included, shares the one copy.
            if (item.tag.Equals("skin") || item.tag.Equals("skinChild"))
            { continue; }
            item.material = mat;
        }
    }

    private Transform DefineSkinTransform()
    {
        return transform;
    }

}
