/*
 * Points the player at the free chest's buy button inside the skin chests window and blocks clicks
 * on the window's other buttons until that one is pressed. Init either hooks a window already in
 * the scene or waits for one to begin showing. Both paths mark it as a tutorial drop once its show
 * animation ends and then call Preparations. Preparations finds the target button and turns off
 * raycasts on the rest, Show adds the bubble and pointer, and Complete turns raycasts back on for
 * the groups it collected.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class OpenFreeSkinChest : TutorialStep
{
#region fields

    private ClickData _data;
    private UiPointerController _pointer;
    private bool _hasQuestAnimation;
    private LocationUI _ui;
   
    private Button _freeChestInfoButton;
    private List<Button> _deactivateButtonsList = new List<Button>();
    private List<CanvasGroup> _canvasGroups=new List<CanvasGroup>();

#endregion

#region methods

    public OpenFreeSkinChest(int levelId) : base(levelId)
    {
    }

    protected override void Init()
    {
        PhrasesManager.Instance.MutePets();

        // Unlike ClickToSkinShop, completing this step stores it as the saved skin-story step.
        saveStep=true;

        _data = new ClickData
        {
            uiElementName = "DailyBonusButton",
            bubbleText = Localization.Instance.locale.tutorial.location.openFreeChest,
            bubbleSide = ObjectSide.UpperRight,
            pointerFlipMode = ObjectFlipMode.Left,
            pointerTargetSide = ObjectSide.UpperRight,
            pointerOwnPos = new Vector2(75f,50f)
        };

        
        window = Object.FindObjectOfType<SkinChestsWindow>();

        if (window != null)
        {
          // Special UI stays locked until Show has set up the raycast blockers.
          InputUtility.LockSpecialUi();
          Main.SetCloseOnBackKeyState(true);
          window.OnShowAnimDone -= OnShowAnimDone;
          window.OnShowAnimDone += OnShowAnimDone;
        }
        else
        {
            // Every window that begins showing reaches OnWindowBeginShow, which ignores all but
            // SkinChestsWindow and unsubscribes only when it finds one.
            WindowsManager.Instance.OnWindowBeginShow -= OnWindowBeginShow;
            WindowsManager.Instance.OnWindowBeginShow += OnWindowBeginShow;
        }

    }

    void OnShowAnimDone()
    {
      if (window == null)
      {
        return;
      }

      ((window as SkinChestsWindow)).IsTutorialDrop = true;

      Preparations(window);
    }
    private void OnWindowBeginShow(WindowController window)
    {
        if (window is SkinChestsWindow)
        {
          WindowsManager.Instance.OnWindowBeginShow -= OnWindowBeginShow;
          InputUtility.LockSpecialUi();
          Main.SetCloseOnBackKeyState(true);
          this.window = window;
          ((window as SkinChestsWindow)).IsTutorialDrop = true;
          window.OnShowAnimDone -= OnWindowShowAnimDone;
          window.OnShowAnimDone += OnWindowShowAnimDone;
       }
    }

    private void OnWindowShowAnimDone()
    {

      if (window == null)
      {
        return;
      }

      window.OnShowAnimDone -= OnWindowShowAnimDone;

      Preparations(window);

    }
    void Preparations(WindowController window)
    {
     
      // The button list is rebuilt on each call, while _canvasGroups is appended to, so Complete
      // restores groups from every call.
      _deactivateButtonsList = window.transform.GetComponentsInChildren<Button>().ToList();
      foreach (Button bt in _deactivateButtonsList)
      {
        // The target is a button named BuyButton whose grandparent is named Chest_0; skipping it
        // here leaves it clickable. If several match, the last one found is kept.
        if (bt.transform.parent.parent.name.Equals("Chest_0")&&bt.name.Equals("BuyButton"))
        {
          _freeChestInfoButton = bt;
          continue;
        }

        // A CanvasGroup is added where missing because blocksRaycasts lives on that component;
        // added groups stay on the buttons after the step.
        if (bt.GetComponent<CanvasGroup>() == null)
        {
          bt.gameObject.AddComponent<CanvasGroup>();
        }
           
        
        var canvGr = bt.GetComponent<CanvasGroup>();
        _canvasGroups.Add(canvGr);
        canvGr.blocksRaycasts = false;

      }
    
      var contentContainer = window.transform.GetChild(0);

      if (contentContainer != null)
      {
        // The second child of the window's first child is deactivated here, and this step does not
        // reactivate it.
        var toggles = contentContainer.GetChild(1);

        if (toggles != null)
        {
          toggles.gameObject.SetActive(false);
        }
      }
     
      Show();
    }
    
    protected override void Show()
    {
    // When no matching button was found, the step completes at once instead of waiting for a click
    // that cannot come.
    if (_freeChestInfoButton == null)
    {
      Complete();
      InputUtility.UnlockSpecialUi();
      return;
    }

    bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);

     
      
      // Unlike ClickToSkinShop, the pointer uses the position mode and own offset from _data, here
      // (75, 50).
      _pointer = utility.PointArrowToUiElement(_freeChestInfoButton.gameObject, _data.pointerTargetSide, _data.pointerFlipMode,
            _data.pointerPosMode, _data.pointerOwnPos);

        utility?.WaitForButtonClick(_freeChestInfoButton, Complete);
        
        

        InputUtility.UnlockSpecialUi();
    }

    public override void Complete()
    {
      Clear();

      // Re-enables raycasts on every collected button, including groups added by an earlier
      // Preparations call.
      foreach (CanvasGroup canvGr in _canvasGroups)
      {
        canvGr.blocksRaycasts = true;
      }

      base.Complete();
    }

    private void Clear()
    {
        if (_pointer != null && _pointer.gameObject != null)
        {
            Object.Destroy(_pointer.gameObject);
        }

        if (bubble != null)
        {
            bubble.Close();
        }
    }

    /// <summary>
    /// As the base class does for the bubble, the pointer is hidden whenever a window begins
    /// showing and shown again once no window is open.
    /// </summary>
    protected override void OnWindowShow(WindowController windowController)
    {
        base.OnWindowShow(windowController);

        if (_pointer != null)
        {
            _pointer.gameObject.SetActive(false);
        }
    }

    protected override void OnAllWindowsClosed()
    {
        base.OnAllWindowsClosed();

        if (_pointer != null)
        {
            _pointer.gameObject.SetActive(true);
        }
    }

#endregion
}
