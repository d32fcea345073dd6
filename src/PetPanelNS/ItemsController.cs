/*
 * Keeps the pet panel's skin list for one pet. It builds a filtered, sorted list of skin library
 * items and hands it to the scroll bar, which creates the PetItem cards and reports each back. A
 * map from skin id to card then lets user data events update the right card. It also tracks the
 * one selected card and routes info clicks to the info panel or event windows. Calls go:
 * constructor, then Load to subscribe, then UpdateItems to set the pet; Clear removes the
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using ZalmeNex;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

namespace PetPanelNS
{
    public class ItemsController
    {
        const int PAGE_QUANTITY = 5;
        const int FIRST_PET_ID = 2;

        readonly List<PetPanelScrollBarElementMain> _items = new();

        /// <summary>
        /// Maps skin id to its card for the loaded pet; it is cleared and refilled on every
        /// LoadItemsByPet.
        /// </summary>
        readonly Dictionary<int, PetItem> _skinIdToIndex = new();

        private RectTransform _parent;

        private Action<PetSkinLibItem, bool> _onSkinSelected;

        private InfoPanelController _infoPanelController;

        /// <summary>
        /// The raised card, or null; only one card is selected at a time.
        /// </summary>
        private PetItem _selectedItem;

        /// <summary>
        /// Set only by UpdateItems; the event handlers and reloads rely on it to know which pet is
        /// shown.
        /// </summary>
        private int _petID;

        private int _page;

        private Dictionary<int, Texture2D> _previews;

        readonly List<PetSkinLibItem> _libItemList = new();
        PetPanelScrollBarController _scrollBar;

        public ItemsController(PetPanelScrollBarController scrollBar, Button leftButton, Button rightButton, GameObject leftButtonReminder, GameObject rightButtonReminder)
        {
            // The arrow buttons scroll the list directly. The scroll bar also receives their
            // objects, the reminder markers and OnItemHided for cards it hides.
            leftButton.onClick.AddListener(scrollBar.SnapToPrevSkin);
            rightButton.onClick.AddListener(scrollBar.SnapToNextSkin);

            _scrollBar = scrollBar;
            _scrollBar.Load(leftButton.gameObject, rightButton.gameObject, leftButtonReminder, rightButtonReminder, OnItemHided);
        }

        public void LoadItemsByPet(int petId, Action onItemsLoaded)
        {
            // The map is emptied before the scroll bar reports cards again, because Dictionary.Add
            // throws on a key that is already present.
            _skinIdToIndex.Clear();
            SetLibItems(petId);

            _scrollBar.LoadItemsByPet(petId, OnItemClick, OnInfoClick, _libItemList, OnItemLoaded, onItemsLoaded);
        }

        void OnItemLoaded(PetSkinLibItem libItem, PetItem petItem) 
        {
            _skinIdToIndex.Add(libItem.id, petItem);
        }

        public void Load(Action<PetSkinLibItem, bool> OnSkinSelected, ItemInfo infoPanel)
        {
            _onSkinSelected = OnSkinSelected;

            _infoPanelController = new InfoPanelController();
            _infoPanelController.Load(infoPanel);

            // These subscriptions stay active until Clear is called.
            UserData.Instance.pets.OnActiveSkinChanged += OnActiveSkinChanged;
            UserData.Instance.petSkin.OnSkinAquired += OnNewSkinAquired;
        }

        void OnActiveSkinChanged(int petID, int oldSkin, int newSkin)
        {
            // Changes for other pets are ignored. For this pet, the old card becomes aquired and
            // the new one choosen and lowered, each only if its card exists.
            if (petID != _petID)
                return;

            _skinIdToIndex.TryGetValue(oldSkin, out PetItem oldItem);
            _skinIdToIndex.TryGetValue(newSkin, out PetItem newItem);

            if(oldItem != null)
                oldItem.SetState(PetItemState.aquired);
            if(newItem != null)
            {
                newItem.SetState(PetItemState.choosen);
                newItem.SetUsual();
            }
        }

        void OnNewSkinAquired(int skinID)
        {
            _skinIdToIndex.TryGetValue(skinID, out PetItem petItem);

            if(petItem != null)
                petItem.SetState(PetItemState.aquired);

            // After updating the card, the whole list is rebuilt, because acquiring a skin can
            // change which skins pass the filter and how they sort.
            LoadItemsByPet(_petID, null);
        }

        public void SetLibItems(int petID)
        {
            _libItemList.Clear();
            // Per skin of this pet, acquired skins and non-event skins are always listed. An
            // unowned event skin is listed only when the event drop has at least one skin. If that
            // first drop skin has a Halloween rarity, only Halloween-rarity skins pass, so an
            // unowned event skin of another rarity is left out.
            var eventDropData = UserData.Instance.events.UsualEvent.GetSkinEventDrop(true);

            foreach (var element in PetSkinLibrary.Instance.itemsDict)
            {
                var item = (PetSkinLibItem)element.Value;
                if (item.pet != petID)
                {
                    continue;
                }

                if (UserData.Instance.petSkin.IsAquired(item.id))
                {
                    _libItemList.Add(item);
                    continue;
                }

                if (!PetSkinLibrary.Instance.IsEventSkin(item.id))
                {
                    _libItemList.Add(item);
                    continue;
                }

                if (eventDropData == null || eventDropData.data.skin == null || eventDropData.data.skin.Length == 0)
                    continue;

                var quality = UserData.Instance.petSkin.GetSkinRarity(eventDropData.data.skin[0].id);
                if (quality == PetSkinLibrary.Rarity.HalloweenEvent || quality == PetSkinLibrary.Rarity.HalloweenChest)
                {
                    if(item.Rarity != PetSkinLibrary.Rarity.HalloweenEvent && item.Rarity != PetSkinLibrary.Rarity.HalloweenChest)
                        continue;
                }

                _libItemList.Add(item);
            }

            SortLibItemList();
        }

        public void UpdateItems(int petID, Dictionary<int, Texture2D> previews, Action onItemsLoaded)
        {
            _petID = petID;
            _libItemList.Clear();
            _previews = previews;
            _page = 0;

            foreach (var element in PetSkinLibrary.Instance.itemsDict)
            {
                var item = (PetSkinLibItem)element.Value;
                if (item.pet != petID)
                {
                    continue;
                }

                _libItemList.Add(item);
            }

            LoadItemsByPet(_petID, onItemsLoaded);
        }

        private void SortLibItemList()
        {
            // Puts the pet's equipped skin first, then acquired before unacquired skins, and
            // within each group higher rarity first. For two acquired skins of rarity 1 and 3, the
            // result 3 - 1 = 2 is positive, so the rarity 3 skin sorts first.
            _libItemList.Sort(delegate (PetSkinLibItem a, PetSkinLibItem b)
            {
                if (a.id == b.id)
                {
                    return 0;
                }

                if (UserData.Instance.pets.GetSkin(a.pet) == a.id)
                {
                    return -1;
                }

                if (UserData.Instance.pets.GetSkin(b.pet) == b.id)
                {
                    return 1;
                }

                var drawed1 = UserData.Instance.petSkin.IsAquired(a.id);
                var drawed2 = UserData.Instance.petSkin.IsAquired(b.id);

                if (drawed1 && drawed2)
                {
                    return b.rarity - a.rarity;
                }

                if (drawed1)
                {
                    return -1;
                }

                if (drawed2)
                {
                    return 1;
                }

                return b.rarity - a.rarity;
            });
        }

        private bool CheckItemsByNotApplied(int first, int last)
        {
            // The range is half-open, so first is checked and last is not. The method returns true
            // at the first skin the user has not applied.
            for (var i = first; i < last; i++)
            {
                if (UserData.Instance.petSkin.IsNotApplied(_libItemList[i].id))
                {
                    return true;
                }
            }

            return false;
        }

        private void OnInfoClick(PetItem item)
        {
            bool IsSkinEventOffer = item.LibItem.id == UserData.Instance.events.UsualEvent.SkinEventOfferId;
            // HalloweenEvent skins and the event's offered skin open their own windows and close
            // the info panel. Any other skin becomes the info panel's target.
            if(item.LibItem.Rarity == PetSkinLibrary.Rarity.HalloweenEvent)
            {
                _infoPanelController.HidePanel(true);
                WindowsManager.Instance.ShowEventSkinWindow(item.LibItem.Rarity);
            }
            else if (IsSkinEventOffer)
            {
                _infoPanelController.HidePanel(true);
                WindowsManager.Instance.ShowEventSkinOfferWindowByExtended(null, false, "eventSkin");
            }
            else
                _infoPanelController.SetTarget(item);

            if (item == _selectedItem)
            {
                return;
            }

            // Opening info for another card lowers and clears the current selection.
            if (_selectedItem)
            {
                _selectedItem.SetUsual();
                _selectedItem = null;
            }
        }

        private void OnItemClick(PetItem item)
        {
            // Clicking the selected card again does nothing.
            if (item == _selectedItem)
            {
                return;
            }

            _infoPanelController.HidePanel(true);

            if (_selectedItem)
            {
                _selectedItem.SetUsual();
            }

            _selectedItem = item;
            
            // The equipped skin becomes selected but is not raised, so its action button stays
            // hidden.
            if (item.LibItem.id != UserData.Instance.pets.GetSkin(_petID))
                _selectedItem.SetSelected();

            // The owner is told of every new selection, with false as the second argument.
            _onSkinSelected(_selectedItem.LibItem, false);
        }

        private void OnItemHided(PetItem item)
        {
            // Clears the info panel target and the selection for a card the scroll bar hides.
            if (_infoPanelController.GetTarget() == item)
            {
                _infoPanelController.HidePanel();
            }

            if (item == _selectedItem)
            {
                _selectedItem.SetUsual();
                _selectedItem = null;
            }
        }

        public void Clear()
        {
            UserData.Instance.pets.OnActiveSkinChanged -= OnActiveSkinChanged;
            UserData.Instance.petSkin.OnSkinAquired -= OnNewSkinAquired;
        }

        public InfoPanelController GetInfoPanelController()
        {
            return _infoPanelController;
        }
    }
}
