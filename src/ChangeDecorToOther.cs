/*
 * Guides the player to a decor object in the garden location and ends once the decor-change window
 * finishes its opening animation. Init waits for the "LocationGarden" scene if it is not loaded
 * yet. Preparations then locks special input and either shows at once or, while quest 4 is not
 * completed, waits for ChangeDecorWindow to confirm an item. Show hides parts of the location UI
 * and starts a coroutine that, after a delay, points an arrow at "decor_14", shows the bubble and
 * moves the camera there. When the decor window begins showing, the UI comes back; its
 * animation-done event unlocks input and completes the step.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ChangeDecorToOther : TutorialStep
{
    private ClickData _data;

    private ScenePointerController _pointer;

    /// <summary>
    /// True while quest 4 is not completed; it makes the step wait for an item confirmation first
    /// and lengthens the pointer delay from 1 to 3 seconds.
    /// </summary>
    private bool _hasQuestAnimation;

    private LocationUI _ui;
        
    public ChangeDecorToOther(int levelId) : base(levelId, TutorialScene.LocationUI)
    {
    }

    protected override void Init()
    {
        saveStep = true;
        _data = new ClickData
        {
            bubbleText = Localization.Instance.locale.tutorial.location.changeDecorToOther,
            showHider = false,
            bubbleSide = ObjectSide.Bottom
        };

        _hasQuestAnimation = !UserData.Instance.quest.IsCompleted(4);


        // If the scene is already loaded, sceneLoaded will not fire for it again, so preparation
        // runs directly; otherwise the handler waits for the load.
        Scene locationScene = SceneManager.GetSceneByName("LocationGarden");

        if (locationScene.isLoaded)
        {
            Preparations();
        }
        else
        {
            SceneManager.sceneLoaded += SceneLoaded;
        }
    }

    private void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "LocationGarden"  && scene.isLoaded)
        {
            // The handler detaches before preparing, so a later load of the same scene does not
            // run the preparation a second time.
            SceneManager.sceneLoaded -= SceneLoaded;
            Preparations();
        }
    }
    
    private void Preparations()
    {
        // Special input stays locked from here until the coroutine has found its target, or until
        // the step ends through CompleteByError.
        InputUtility.LockSpecialInput();
        if (_hasQuestAnimation)
        {
            // OnQuestCompleted detaches itself on the first confirmation, so Show runs only once
            // on this path.
            ChangeDecorWindow.OnItemConfirmed += OnQuestCompleted;
        }
        else
        {
            Show();
        }
    }

    private void OnQuestCompleted(int decorId, int decorStyle)
    {
        ChangeDecorWindow.OnItemConfirmed -= OnQuestCompleted;
        Show();
    }

    protected override void Show()
    {
        // The UI is kept in a field so OnChangeDecorWindowBeginShow can restore it later; when no
        // LocationUI exists, hiding is skipped and the step still goes on.
        _ui = Object.FindObjectOfType<LocationUI>();
        if (_ui != null)
        {
            _ui.HideUI(false,true,true,true, false);
            if (_hasQuestAnimation || UserData.Instance.decor.DecorChangeIsActive())
            {
                _ui.HideUI(false,true,true,true, false);
            }
            _ui.ShowSoftMoneyPanel();
        }
        base.Show();

        EnablePointerToObject();
    }
        
    private void TryHideBubble()
    {
        if (FeedBubbleController.ReminderToy)
        {
            FeedBubbleController.ReminderToy.HideBubble(false);
        }
    }
    
    private IEnumerator EnablePointerToObjectEnumerator()
    {
        LocationScene instance = LocationScene.Instance;
        // The instance is read before the wait, so the null check below tests that earlier value;
        // the wait is 3 seconds on the quest path and 1 second otherwise.
        yield return new WaitForSeconds(_hasQuestAnimation ? 3f : 1f); 
        if (instance == null)
        {
            CompleteByError();
            yield break;
        }

        // Input is unlocked before the window handlers are attached so the player can tap the
        // decor and open the window.
        InputUtility.UnlockSpecialInput();
        
        WindowsManager.Instance.OnWindowBeginShow += OnChangeDecorWindowBeginShow;
        ChangeDecorWindow.OnAnimDone += AfterChangeDecorWindowOpen;

        // Without this object there is nothing to point at, so the step ends through
        // CompleteByError, which also unlocks input and shows the UI.
        var obj = GameObject.Find("decor_14");
        if (obj == null)
        {
            CompleteByError();
            yield break;
        }
            
        _pointer = utility.PointArrowToGameobject(obj, _data.pointerTargetSide, ObjectFlipMode.Right, ObjectPositionMode.Close);
        // The fixed local offset replaces the position that the utility gave the arrow.
        _pointer.transform.localPosition = new Vector3( -1.5f, 2.5f, -4f);

        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);

        // Hides any reminder toy bubble so that it does not overlap the tutorial bubble.
        TryHideBubble();
        
        instance.MoveCameraToPosition(obj.transform.position, 1.4f);
    }

    private void OnChangeDecorWindowBeginShow(WindowController window)
    {
        // Other windows are ignored, and the handler stays attached until the decor window itself
        // begins showing.
        if (window is ChangeDecorWindow)
        {
            WindowsManager.Instance.OnWindowBeginShow -= OnChangeDecorWindowBeginShow;

            if (_ui != null)
            {
                _ui.ShowUI();
            }
        }
    }

    private void EnablePointerToObject()
    {
        MainBehavior.Instance.StartCoroutine(EnablePointerToObjectEnumerator());
    }
        

    private void AfterChangeDecorWindowOpen()
    {
        // OnAnimDone is static, so detaching keeps a later window animation from completing this
        // step again.
        ChangeDecorWindow.OnAnimDone -= AfterChangeDecorWindowOpen;

        InputUtility.UnlockSpecialInput();
        Complete();
    }
        
    private void Clear()
    {
        if(_pointer != null && _pointer.gameObject != null)
            Object.Destroy(_pointer.gameObject);
        if (bubble != null)
        {
            bubble.Close();
        }
    }
        
    private void CompleteByError()
    {
        InputUtility.UnlockSpecialInput();
        Object.FindObjectOfType<LocationUI>().ShowUI();
        Complete();
    }

    public override void Complete()
    {
        Clear();
        base.Complete();
    }
}
