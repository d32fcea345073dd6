/*
 * Shows a level-start-window hint for boost 2, following the same pattern as the boost 3 helper
 * but only for levels whose type is "simple". Init grants one boost 2 if the player has none and
 * subscribes to the start window's load and animation-done events. Loading the garden scene, or an
 * immediate call when it is already loaded, arms a play-button click that locks special UI. On
 * load, the boost counters are hidden and boost 3 items are marked unavailable. On animation done,
 * a bubble and arrow point at LevelStartBoostButton_2 until any click calls Complete.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BirdHelper : TutorialStep
    {
        private UiPointerController _pointer;
        private GameObject _boostItem;
        public BirdHelper(int levelId) : base(levelId, TutorialScene.Unknow)
        {
        }

        protected override void Init()
        {
            // A count of 0 gets one boost 2 added; any positive count is left as it is.
            if (UserData.Instance.boost.GetCount(2) < 1)
            {
                UserData.Instance.boost.AddBoost(2, 1, true);
            }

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
            // Both conditions must hold, the matching level order and type "simple"; any other
            // window leaves the handler subscribed for a later one.
            if (levelLibItem.order != LevelId || levelLibItem.type != "simple")
            {
                return;
            }

            LevelStartWindow.OnLoaded -= OnLevelStartWindowLoaded;

            var boostItems = Resources.FindObjectsOfTypeAll(typeof(LevelStartBoostItem));
            if (boostItems != null)
            {
                foreach (LevelStartBoostItem lsbi in boostItems as LevelStartBoostItem[])
                {
                    // Only items with BoostId 3 are made unavailable, while every item found has
                    // its counter disabled.
                    if (lsbi.BoostId == 3)
                    {
                        lsbi.SetNotAvaibleBoost();
                    }
                    lsbi.DisableCounter();
                } 
            }
        }

        /// <summary>
        /// Fires for every scene load, but acts and unsubscribes only for the loaded garden scene.
        /// </summary>
        void SceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == "LocationGarden" && scene.isLoaded)
            {
                SceneManager.sceneLoaded -= SceneLoaded;
                Preparations();
            }
        }

        void Preparations()
        {
            GameObject playButton = GameObject.Find("PlayButton");
            if (playButton != null)
            {
                if (utility != null)
                {
                    utility.WaitForButtonClick(playButton.transform.GetComponentInChildren<Button>(), InputUtility.LockSpecialUi);
                }
            }
        }

        private void DelayedStart(LevelLibItem levelLibItem)
        {
            if (levelLibItem.order != LevelId || levelLibItem.type != "simple")
            {
                return;
            }

            // The lock taken here is released by Complete, whether the button is found or not.
            InputUtility.LockSpecialUi();
            LevelStartWindow.OnAnimDone -= DelayedStart;
            // The button is looked up only while nothing is cached, so a button found earlier is
            // reused.
            if(_boostItem == null)
            {
                _boostItem = GameObject.Find("LevelStartBoostButton_2");
            }
            if (_boostItem == null)
            {
                // A missing button ends the step at once rather than leaving special UI locked
                // with nothing to click.
                Complete();
                return;
            }            
            Show();
        }

        protected override void Show()
        {
            ShowBubble();
            ShowPointers();
            // The release of any click completes the step; Complete then undoes the bubble, arrow
            // and lock.
            utility.WaitForAnyClick(Complete, TutorialUtility.WaitForClickType.onUp);
        }

        private void ShowBubble()
        {
            string text = Localization.Instance.locale.tutorial.location.birdHelper;

            bubble = WindowsManager.Instance.ShowTutorialBubble(text);
            bubble.MoveToSide(ObjectSide.Top);
        }

        private void ShowPointers()
        {
            _pointer = utility.PointArrowToUiElement(_boostItem.gameObject, ObjectSide.LowerLeft, ObjectFlipMode.Right, ObjectPositionMode.Close);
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

            // Check runs only when the button's parent has a LevelStartBoostItem component.
            if (_boostItem != null && _boostItem.transform.parent != null && _boostItem.transform.parent.GetComponent<LevelStartBoostItem>() != null)
            {
                _boostItem.transform.parent.GetComponent<LevelStartBoostItem>().Check();
            }
            base.Complete();
        }

        protected void OnAllWindowsClosed()
        {
            // After the restart, this instance's bubble and pointer are destroyed, and
            // TutorialManager starts a fresh BirdHelper step in the main story.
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
            TutorialManager.Instance.StartStep<BirdHelper>(UserTutorialData.EStory.MainStory);
        }
    }
