/*
 * Defines the three card states of a skin in the pet panel: equipped, acquired and still in the
 * store. Start sets the card's reminder, info button, status text and button caption, and Execute
 * is what the card's action button does. The states hold no per-card data, so one static instance
 * of each serves every card.
 */
using Coffee.UIExtensions;
using ZalmeNex;
using UnityEngine;

namespace PetPanelNS
{
    public abstract class PetItemState
    {
        public static PetItemState choosen = new ChoosenState();
        public static PetItemState aquired = new AquiredState();
        public static PetItemState inStore = new StoreState();

        /// <summary>
        /// Empty for every state; PetItem.SetState still calls it on the outgoing state before the
        /// next state's Start.
        /// </summary>
        public void OnExit(PetItem item)
        {

        }

        public abstract void Execute(PetItem item);
        public abstract void Start(PetItem item);
    }

    public class ChoosenState : PetItemState
    {
        const uint textColor = 0xBFFF40FF;
        /// <summary>
        /// The equipped skin has no action, and ItemsController does not raise its card, so the
        /// button is not shown.
        /// </summary>
        public override void Execute(PetItem item)
        {

        }

        public override void Start(PetItem item)
        {
            item.UpdateNewSkinRemainderVisibility(false);
            item.UpdateInfoVisibility(false);
            item.UpdateStatusText(Localization.Instance.locale.windows.petSkin.onPetStatus, default(Color).FillFromUint(textColor));
        }
    }

    public class AquiredState : PetItemState
    {
        const uint textColor = 0xFFFFFFFF;
        public override void Execute(PetItem item)
        {
            // Equips the skin in user data, then writes it to the log table.
            UserData.Instance.pets.SetSkin(item.LibItem);

            LogManager.Instance.Table.AddSkin(item.LibItem);
        }

        public override void Start(PetItem item)
        {
            // The new-skin reminder shows only while the skin is not yet applied.
            bool isNotApplied = UserData.Instance.petSkin.IsNotApplied(item.LibItem.id);

            item.UpdateNewSkinRemainderVisibility(isNotApplied);
            item.UpdateInfoVisibility(false);
            item.UpdateStatusText(Localization.Instance.locale.windows.petSkin.aquiredStatus, default(Color).FillFromUint(textColor));
            item.UpdateButtonText(Localization.Instance.locale.windows.petSkin.setupBtnTitle);
        }
    }

    public class StoreState : PetItemState
    {
        public override void Execute(PetItem item)
        {
            // Follows the same branching as the info click in ItemsController: HalloweenEvent
            // skins and the event's offered skin open event windows.
            bool IsSkinEventOffer = item.LibItem.id == UserData.Instance.events.UsualEvent.SkinEventOfferId;
            if(item.LibItem.Rarity == PetSkinLibrary.Rarity.HalloweenEvent)
            {
                WindowsManager.Instance.ShowEventSkinWindow(item.LibItem.Rarity);
            }
            else if (IsSkinEventOffer)
            {
                WindowsManager.Instance.ShowEventSkinOfferWindowByExtended(null, false, "eventSkin");
            }
            else
            {
                // Hides the pet in the scene before opening the chest panel and passes a callback
                // that shows the same pet again.
                LocationScene.Instance.HidePet(item.LibItem.pet);

                WindowsManager.Instance.ShowSkinChestsPanel(() => 
                {
                    LocationScene.Instance.ShowPet(item.LibItem.pet);
                });
            }
        }

        public override void Start(PetItem item)
        {
            item.UpdateInfoVisibility(true);
            item.UpdateNewSkinRemainderVisibility(false);
            item.UpdateButtonText(Localization.Instance.locale.windows.petSkin.buyBtnTitle);
            // Clears the status text; default supplies a default Color.
            item.UpdateStatusText(string.Empty, default);
        }
    }
}
