/*
 * Shows one shared ItemInfo hint under whichever PetItem was tapped. SetTarget stops any running
 * tween and pending auto-hide, and hides the hint if the same item is tapped again. Otherwise it
 * reparents the hint under the item's hint parent, scales it up over 0.2 s, fills it with chest
 * icons for the skin and hides it after 2.5 s. Load must run before any other method.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using System;
using Random = UnityEngine.Random;

namespace PetPanelNS
{
    public class InfoPanelController
    {
        private ItemInfo _infoPanel;
        private Coroutine _hideCoroutine;
        private PetItem _clickedItem;
	
        public void Load(ItemInfo infoPanel)
        {
            _infoPanel = infoPanel;
        }

        public void SetTarget(PetItem item)
        {
            // Passing true completes running tweens on the transform before the scale is reset.
            _infoPanel.transform.DOKill(true);
            if (_hideCoroutine != null)
            {
                _infoPanel.StopCoroutine(_hideCoroutine);
            }
            
            if (_clickedItem == item)
            {
                HidePanel();
                return;
            }

            _clickedItem = item;
            _infoPanel.Clear();
            _infoPanel.transform.localScale = new Vector2(0,0);
            _infoPanel.gameObject.SetActive(true);

            _infoPanel.transform.SetParent(item.HintParent, false);
            
            _infoPanel.transform.DOScaleX(1, 0.2f);
            _infoPanel.transform.DOScaleY(1, 0.2f);

            _infoPanel.Load(item.LibItem.Rarity, item.LibItem.id);
            _hideCoroutine = _infoPanel.StartCoroutine(HideInfoPanel());
        }

        public PetItem GetTarget()
        {
            return _clickedItem;
        }

        private IEnumerator HideInfoPanel()
        {
            yield return new WaitForSeconds(2.5f);
            HidePanel();
        }

        /// <summary>
        /// A forced hide cleans up at once; otherwise the panel scales down over 0.2 s and cleans
        /// up when that ends.
        /// </summary>
        public void HidePanel(bool forced = false)
        {
            if (forced)
            {
                CleanUp();
                return;
            }

            _infoPanel.transform.DOScaleX(0, 0.2f);
            _infoPanel.transform.DOScaleY(0, 0.2f).OnComplete(CleanUp);
        }

        private void CleanUp()
        {
            _clickedItem = null;
            _infoPanel.Clear();
            _infoPanel.gameObject.SetActive(false);
            // Detaching from the item keeps the panel out of the item's hierarchy while it is
            // hidden.
            _infoPanel.transform.SetParent(null, false);
        }
    }
}
