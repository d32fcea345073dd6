/*
 * Keeps feeding locked in the garden location until any decor change is done, then shows a
 * reminder bubble with an arrow on the toy feed bubble, and ends when decor with id 36 is tapped.
 * Init subscribes to decor taps and waits for the "LocationGarden" scene if it is not loaded.
 * Preparations locks feeding; while quest 3 is not completed or a decor change is active, it waits
 * for decor placement, which unlocks feeding, for item confirmation, which locks special UI and
 * hides the UI, and for the decor window closing, which shows the step. Complete detaches
 * handlers, removes the pointer and bubble, and restores the money panels and UI.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FeedReminderStep : TutorialStep
{
    private ClickData _data;

    private UiPointerController _pointer;
    
    private bool _hasQuestAnimation;

    private LocationUI _ui;
    
    public FeedReminderStep(int levelId) : base(levelId, TutorialScene.LocationUI)
    {
    }
    protected override void Init()
    {
        DecorController.OnTap += OnTapDecor;
        
        PhrasesManager.Instance.MutePets();
        saveStep = true;
        _data = new ClickData
        {
            pointerTargetSide = ObjectSide.UpperLeft,
            bubbleSide = ObjectSide.UpperRight,
            uiElementName= "PlayButton",
            bubbleText = Localization.Instance.locale.tutorial.location.feedReminderStep,
            showHider = false
        };
        
        _hasQuestAnimation = !UserData.Instance.quest.IsCompleted(3);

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

    /// <summary>
    /// Only id 36 ends the step; other taps are ignored and the handler stays attached.
    /// </summary>
    private void OnTapDecor(int id)
    {
        if (id == 36)
        {
            DecorController.OnTap -= OnTapDecor;
            Complete();
        }
    }
    
    private void EnableArrowOnBubble()
    {
        FeedBubbleController.OnLoaded -= EnableArrowOnBubble;
        
        // Each early return leaves the step with its bubble shown but without an arrow.
        var feedBubbleGameObject = GameObject.Find("ToyBubble(Clone)");

        if (feedBubbleGameObject == null)
            return;

        var pressArea = feedBubbleGameObject.transform.GetChild(0);

        if (pressArea == null)
            return;
        
        if (utility == null)
            return;
        
        _pointer = utility.PointArrowToUiElement(pressArea.gameObject, _data.pointerTargetSide, ObjectFlipMode.Right);
        
        // Parenting to the press area makes the arrow move with the feed bubble; the new local
        // position lifts it to y 1.5 and moves it 0.4 left of its computed x.
        _pointer.transform.SetParent(pressArea);
        _pointer.transform.localPosition = new Vector3(_pointer.transform.localPosition.x - .4f, 1.5f, _pointer.transform.localPosition.z);
    }

    private void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "LocationGarden"  && scene.isLoaded)
        {
            SceneManager.sceneLoaded -= SceneLoaded;
            Preparations();
        }
    }
    
    private void Preparations()
    {
        _ui = Object.FindObjectOfType<LocationUI>();
        FeedingManager.Lock();

        if (_hasQuestAnimation || UserData.Instance.decor.DecorChangeIsActive())
        {
            // Removing before adding keeps each handler attached only once if Preparations runs
            // again.
            LocationScene.OnDecorPlaced -= UnlockFeeding;
            ChangeDecorWindow.OnItemConfirmed -= OnItemConfirmed;
            ChangeDecorWindow.OnClosed -= OnChangeDecorWindowClosed;

            LocationScene.OnDecorPlaced += UnlockFeeding;
            ChangeDecorWindow.OnItemConfirmed += OnItemConfirmed;
            ChangeDecorWindow.OnClosed += OnChangeDecorWindowClosed;
        }
        else
        {
            Show();
        }
    }

    private void OnItemConfirmed(int decorID, int subID)
    {
        ChangeDecorWindow.OnItemConfirmed -= OnItemConfirmed;
        InputUtility.LockSpecialUi();
            
        _ui.HideUI(true,true,true,true, true);
        _ui.HideUI(true,true,true,true, true);
    }

    private void OnBeginGetDrop()
    {
        InputUtility.LockSpecialUi();
    }

    private void OnQuestCompleted()
    {
        InputUtility.LockSpecialUi();
        QuestWindow.OnQuestCompleted -= OnQuestCompleted;
    }
    
    private void OnChangeDecorWindowClosed()
    {
        ChangeDecorWindow.OnClosed -= OnChangeDecorWindowClosed;

        Show();
    }

    protected override void Show()
    {
        // Feeding is unlocked here as well, because on the path that skips the decor change no
        // decor-placed event unlocks it.
        UnlockFeeding(0);
        _ui.HideUI(true,true,true,true, true);
        _ui.HideUI(true,true,true,true, true);


        if (!_hasQuestAnimation)
        {
            _ui.HideUI(true,true,true,true, true);
        }
        
        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);

        EnableArrowOnBubble();

        // Special UI input is unlocked half a second after the bubble appears; on the decor path
        // OnItemConfirmed locked it earlier.
        MainBehavior.Instance.StartCoroutine(UnlockUIAfterDelay());
    }

    private void UnlockFeeding(int decorID)
    {
        LocationScene.OnDecorPlaced -= UnlockFeeding;
        FeedingManager.Unlock();
    }

    IEnumerator UnlockUIAfterDelay()
    {
        yield return new WaitForSeconds(0.5f);
        InputUtility.UnlockSpecialUi();
    }

    public override void Complete()
    {
        // Money panels and the UI are restored only when a LocationUI was found during
        // preparation.
        if (_ui != null)
        {
            _ui.ShowHardMoneyPanel(0f);
            _ui.ShowSoftMoneyPanel();
        }

        LocationScene.OnDecorPlaced -= UnlockFeeding;
        ChangeDecorWindow.OnItemConfirmed -= OnItemConfirmed;
        ChangeDecorWindow.OnClosed -= OnChangeDecorWindowClosed;
        QuestWindow.OnBeginGetDrop -= OnBeginGetDrop;
        
        if(_pointer != null && _pointer.gameObject != null)
            Object.Destroy(_pointer.gameObject);
        if (bubble != null)
        {
            bubble.Close();
        }
        base.Complete();
        if (_ui != null)
        {
            _ui.ShowUI();
        }
    }

    protected override void OnWindowShow(WindowController windowController)
    {
        base.OnWindowShow(windowController);
        // The arrow is hidden while any window shows and reappears in OnAllWindowsClosed.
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
}
