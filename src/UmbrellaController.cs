/*
 * Toy setup for an umbrella: `Start` caches its skinned renderer, adds the attention animation and
 * stores the decor influence radius squared. `places` returns the transforms listed under its
 * places node.
 */
using System.Collections.Generic;
using UnityEngine;

public class UmbrellaController : ToyController
{
    protected override void Start()
    {
        _renderer = transform.GetComponentInChildren<SkinnedMeshRenderer>();
        AddAttentionAnimation();
        _areaRadius2 = SettingsLibrary.Instance.client.decorInfluenceRadius *
                      SettingsLibrary.Instance.client.decorInfluenceRadius;
    }

    public List<Transform> places
    {
        get
        {
            // The lookup runs on every read with no caching, and it returns null only when the
            // "places" node itself is missing.
            Transform decor = transform.Find("decor").Find("fbx").Find("places");

            if (decor == null)
            {
                return null;
            }

            // `true` includes inactive children. The container is removed because
            // `GetComponentsInChildren` also returns the parent's own `Transform`.
            var list = new List<Transform>(decor.GetComponentsInChildren<Transform>(true));
            list.Remove(decor);
            return list;
        }
    }

    public override bool CanShowPetReminder()
    {
        return false;
    }
}
