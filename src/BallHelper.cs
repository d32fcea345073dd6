/*
 * Runs a one-off hint on the level start window for the level whose order equals LevelId. The
 * player gets one boost 3 if they have none, then a bubble and arrow point at
 * LevelStartBoostButton_3 until any click. Init sets up three listeners. Loading the garden scene
 * (or an immediate call if it is already loaded) arms a play-button click that locks special UI.
 * The start window's load event hides the boost counters, and its animation-done event starts the
 * hint. Complete removes the bubble, pointer and UI lock, while OnAllWindowsClosed restarts the
 * step through TutorialManager.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BallHelper : TutorialStep
    {
        private UiPointerController _pointer;
        private GameObject _boostItem;

        public BallHelper(int levelId) : base(levelId, TutorialScene.Unknow)
        {
        }

        protected override void Init()
        {
            // Makes sure there is at least one boost 3 to show: a count of 0 gets one added, and a
            // count of 1 or more is left alone.
            if (UserData.Instance.boost.GetCount(3) < 1)
            {
                UserData.Instance.boost.AddBoost(3, 1, true);
            }

            saveStep = false;

            LevelStartWindow.OnAnimDone += DelayedStart;
            LevelStartWindow.OnLoaded += OnLevelStartWindowLoaded;

            // An already loaded garden scene will not raise sceneLoaded again, so preparation runs
            // now; otherwise SceneLoaded runs it once when the scene loads.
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
            // Start windows for other levels are ignored, and the handler stays subscribed until
            // the matching level's window loads.
            if (levelLibItem.order != LevelId)
            {
                return;
            }

            LevelStartWindow.OnLoaded -= OnLevelStartWindowLoaded;

            // FindObjectsOfTypeAll also returns inactive instances, so counters are disabled even
            // on boost items that are not shown yet.
            var boostItems = Resources.FindObjectsOfTypeAll(typeof(LevelStartBoostItem));
            if (boostItems != null)
            {
                foreach (LevelStartBoostItem lsbi in boostItems as LevelStartBoostItem[])
                {
                    lsbi.DisableCounter();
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
            GameObject playButton = GameObject.Find("PlayButton");
            if (playButton != null)
            {
                if (utility != null)
                {
                    // The play button's click is given LockSpecialUi as its action, so special UI
                    // is locked as soon as the player presses it.
                    utility.WaitForButtonClick(playButton.transform.GetComponentInChildren<Button>(), InputUtility.LockSpecialUi);
                }
            }
        }

        private void DelayedStart(LevelLibItem levelLibItem)
        {
            if (levelLibItem.order != LevelId)
            {
                return;
            }
            // Special UI is locked before the button lookup; Complete unlocks it on both the
            // missing-button path and the normal path.
            InputUtility.LockSpecialUi();
            LevelStartWindow.OnAnimDone -= DelayedStart;
            _boostItem = GameObject.Find("LevelStartBoostButton_3");
            if (_boostItem == null)
            {
                // With no boost button there is nothing to point at, so the step ends at once
                // instead of waiting for a click.
                Complete();
                return;
            }
            Show();
        }

        protected override void Show()
        {
            ShowBubble();
            ShowPointers();
            // The release of any click completes the step.
            utility.WaitForAnyClick(Complete, TutorialUtility.WaitForClickType.onUp);
        }

        private void ShowBubble()
        {
            string text = Localization.Instance.locale.tutorial.location.ballHelper;

            bubble = WindowsManager.Instance.ShowTutorialBubble(text);
            bubble.MoveToSide(ObjectSide.Top);
        }

        private void ShowPointers()
        {
            _pointer = utility.PointArrowToUiElement(_boostItem.gameObject,ObjectSide.LowerLeft, ObjectFlipMode.Right, ObjectPositionMode.Close);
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
                UnityEngine.Object.Destroy(_pointer.gameObject);
            }

            // Check is called only when the button's parent carries a LevelStartBoostItem.
            if (_boostItem != null && _boostItem.transform.parent != null && _boostItem.transform.parent.GetComponent<LevelStartBoostItem>() != null)
            {
                _boostItem.transform.parent.GetComponent<LevelStartBoostItem>().Check();
            }

            base.Complete();
        }

        protected void OnAllWindowsClosed()
        {
            // Restarts this step, removes this instance's bubble and pointer, then has
            // TutorialManager start a fresh BallHelper in the main story.
            RestartStep();

            LevelStartWindow.OnCloseByButton -= OnAllWindowsClosed;
            
            if (bubble != null && bubble.gameObject != null)
            {
                UnityEngine.Object.Destroy(bubble.gameObject);
            }

            if (_pointer != null && _pointer.gameObject != null)
            {
                UnityEngine.Object.Destroy(_pointer.gameObject);
            }

            TutorialManager.Instance.StartStep<BallHelper>(UserTutorialData.EStory.MainStory);
        }
          
    }
