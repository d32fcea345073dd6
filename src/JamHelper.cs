/*
 * Helper step for the level start window of the "simple" level whose order equals LevelId. It
 * makes sure the player has at least one boost with id 8, marks boosts 2 and 3 unavailable and
 * hides every boost counter. It then points an arrow at LevelStartBoostButton_8 until any click
 * completes the step. Window events are filtered by level order and type, so the handlers stay
 * subscribed until the matching window arrives. In the LocationGarden scene, PlayButton is also
 * hooked so special UI is locked once it is clicked.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class JamHelper : TutorialStep
{
    UiPointerController _pointer;
    private GameObject _boostItem;

    public JamHelper(int levelId) : base(levelId, TutorialScene.Unknow)
    {
    }

    protected override void Init()
    {
        // If the player holds fewer than one boost with id 8, exactly one is added. A count of 1
        // or more is left unchanged.
        if (UserData.Instance.boost.GetCount(8)<1) UserData.Instance.boost.AddBoost(8, 1);

        saveStep = false;
        LevelStartWindow.OnAnimDone += DelayedStart;
        LevelStartWindow.OnLoaded += OnLevelStartWindowLoaded;
        if (SceneManager.GetSceneByName("LocationGarden").isLoaded)
        {
            Preparations();
        }
        else
        {
            SceneManager.sceneLoaded += SceneLoaded;
        }
    }

    private void OnLevelStartWindowLoaded(LevelLibItem levelLibItem)
    {
        // Only the start window for this step's level with type "simple" passes. Any other window
        // returns early and leaves the handler subscribed for the next one.
        if (levelLibItem.order != LevelId || levelLibItem.type != "simple")
            return;

        LevelStartWindow.OnLoaded -= OnLevelStartWindowLoaded;
        
        // Resources.FindObjectsOfTypeAll also finds inactive objects, so boost items not currently
        // shown are covered as well.
        var allLevelStartBoosters = Resources.FindObjectsOfTypeAll(typeof(LevelStartBoostItem));

        if (allLevelStartBoosters != null)
        {
            foreach (LevelStartBoostItem boost in allLevelStartBoosters as LevelStartBoostItem[])
            {
                if (boost.BoostId == 3)
                    boost.SetNotAvaibleBoost();

                if (boost.BoostId == 2)
                    boost.SetNotAvaibleBoost();

                // Counters are disabled on every boost item found, not only on boosts 2 and 3.
                boost.DisableCounter();
            }
        }
    }

    private void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "LocationGarden" && scene.isLoaded)
        {
            SceneManager.sceneLoaded -= SceneLoaded;
            Preparations();
        }
    }

    private void Preparations()
    {
        var ctl = GameObject.Find("PlayButton");
        if (ctl != null && utility != null)
        {
            utility.WaitForButtonClick(ctl.transform.GetComponentInChildren<Button>(), InputUtility.LockSpecialUi);
        }
    }

    private void DelayedStart(LevelLibItem levelLibItem)
    {
        if (levelLibItem.order != LevelId || levelLibItem.type != "simple")
            return;

        // Special UI stays locked while the hint is shown; Complete unlocks it.
        InputUtility.LockSpecialUi();
        LevelStartWindow.OnAnimDone -= DelayedStart;
        _boostItem = GameObject.Find("LevelStartBoostButton_8");
        // Without the boost button there is nothing to point at, so the step completes at once.
        // Complete still unlocks the UI and removes the bubble.
        if (_boostItem == null)
        {
            Complete();
            return;
        }

        Show();
    }

    protected override void Show()
    {
        ShowBubble();
        ShowPointers();
        utility.WaitForAnyClick(Complete, TutorialUtility.WaitForClickType.onUp);
    }

    private void ShowBubble()
    {
        string text = Localization.Instance.locale.tutorial.location.jamHelper;
        bubble = WindowsManager.Instance.ShowTutorialBubble(text);
        bubble.MoveToSide(ObjectSide.Top);
    }

    private void ShowPointers()
    {
        _pointer = utility.PointArrowToUiElement(_boostItem.gameObject, ObjectSide.LowerLeft, ObjectFlipMode.Right, 
            ObjectPositionMode.Close);
    }

    public override void Complete()
    {
        LevelStartWindow.OnCloseByButton -= OnAllWindowsClosed;
        InputUtility.UnlockSpecialUi();
        if (bubble != null)
        {
            bubble.Close();
        }

        if (_pointer != null && _pointer.gameObject != null)
        {
            GameObject.Destroy(_pointer.gameObject);
        }
        
        // After the hint is removed, Check is called on the LevelStartBoostItem that is the boost
        // button's parent, when such a component exists.
        if (_boostItem != null && _boostItem.transform.parent != null && _boostItem.transform.parent.GetComponent<LevelStartBoostItem>() != null)
        {
            _boostItem.transform.parent.GetComponent<LevelStartBoostItem>().Check();
        }

        base.Complete();
    }

    protected void OnAllWindowsClosed()
    {
        RestartStep();
        LevelStartWindow.OnCloseByButton -= OnAllWindowsClosed;
        {
            if (bubble != null && bubble.gameObject != null)
            {
                GameObject.Destroy(bubble.gameObject);
            }

            if (_pointer != null && _pointer.gameObject != null)
            {
                GameObject.Destroy(_pointer.gameObject);
            }

        }
        TutorialManager.Instance.StartStep<JamHelper>(UserTutorialData.EStory.MainStory);
    }
}
