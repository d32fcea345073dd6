using System;
using Assets.Scripts._Main.Main_screen.ScrollBar;
using UnityEngine;

/// <summary>
/// Slot of the pet panel's skin strip. Its PetItem card is created on first show, given its preview
/// (a local one at once, a downloaded one when it arrives) and reported through onLoaded. When the
/// card leaves the visible range, onHided gets it.
/// </summary>
public class PetPanelScrollBarElementMain : ScrollbarElementMain
{
    private PetPanelScrollBarController _scrollBar;
    private PetSkinLibItem _libItem;
    private Action<PetItem> _onClick;
    private Action<PetItem> _onInfo;
    private Action<PetSkinLibItem, PetItem> _onLoaded;
    private Action<PetItem> _onHided;

    public PetItem Item { get; private set; }

    public PetSkinLibItem LibItem
    {
        get { return _libItem; }
    }

    public void Load(PetPanelScrollBarController scrollBar, PetSkinLibItem libItem, RectTransform center,
        Action<PetItem> onClick, Action<PetItem> onInfo, Action<PetSkinLibItem, PetItem> onLoaded, Action<PetItem> onHided)
    {
        _scrollBar = scrollBar;
        _libItem = libItem;
        _center = center;
        _onClick = onClick;
        _onInfo = onInfo;
        _onLoaded = onLoaded;
        _onHided = onHided;
    }

    public override void LoadElement()
    {
        _elementGameobject = Instantiate(_scrollBar.ElementPrefabInside, transform);
        Item = _elementGameobject.GetComponent<PetItem>();
        Element = Item;

        Item.Init(_onClick, _onInfo);

        Texture2D preview = null;
        if (_libItem.isLocal)
            preview = Resources.Load<Texture2D>("PetSkins/" + _libItem.id + "/preview");
        Item.Load(_libItem, preview);

        if (!_libItem.isLocal)
        {
            DLCManager.DownloadAssetBundle(_libItem.id, _libItem.asset, 0, "preview.png", o =>
            {
                var texture = o as Texture2D;
                if (Item != null && texture != null)
                    Item.Load(_libItem, texture);
            });
        }

        if (_onLoaded != null)
            _onLoaded(_libItem, Item);
    }

    public override void Show(bool visibleState)
    {
        base.Show(visibleState);

        if (!visibleState && Item != null && _onHided != null)
            _onHided(Item);
    }
}
