/*
 * Guides the player from the location screen back to the PlayButton. Init locks special UI, mutes
 * pets and picks a trigger: the end of the interaction with decor 36 if FeedReminderStep ran this
 * session, otherwise the location scene becoming active. Preparations then finds LocationUI and
 * shows a bubble. Part 1 ends on the first pressed click or after ten seconds, whichever comes
 * first, and makes sure the location UI is visible. Parts 2 and 3 then place an arrow on the
 * PlayButton and unlock UI, and clicking that button completes the step.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayToEarnMoney4 : TutorialStep
    {
        private ClickData _data;

        private UiPointerController _pointer;

        private LocationUI _ui;

        private Coroutine _coroutine;

        /// <summary>
        /// Set once the decor 36 interaction has ended; Init takes the toy path only while it is
        /// false.
        /// </summary>
        private bool _toyInteractionFinished;

        public PlayToEarnMoney4(int levelId) : base(levelId, TutorialScene.LocationUI)
        {
        }
        
        protected override void Init()
        {
            InputUtility.LockSpecialUi();
            PhrasesManager.Instance.MutePets();
            saveStep = false;

            _data = new ClickData()
            {
                bubbleSide = ObjectSide.LowerLeft,
                uiElementName = "PlayButton",
                bubbleText = Localization.Instance.locale.tutorial.location.feedComplete,
                showHider = false
            };

            if (TutorialManager.Instance.IsStepDuringThisSession(nameof(FeedReminderStep), UserTutorialData.EStory.MainStory) //заглядывать в шаг назад - дикость, но иначе сложно реализовать эту задумку
                && !_toyInteractionFinished)
            {
                TutorialManager.Instance.GetStep(nameof(FeedReminderStep), UserTutorialData.EStory.MainStory).IsStepDuringThisSession = false;
                // Removing before adding keeps a single subscription if Init runs more than once.
                ToyController.OnToyInteractionEnd -= OnToyInteractionFinish;
                ToyController.OnToyInteractionEnd += OnToyInteractionFinish;
            }
            else
            {
                Scene locationScene = SceneManager.GetSceneByName(LOCATION_SCENE_NAME);
                // An already active location scene raises no activeSceneChanged event, so
                // preparation starts at once.
                if (SceneManager.GetActiveScene() == locationScene)
                {
                    Preparations();
                }
                else
                {
                    SceneManager.activeSceneChanged -= OnActiveSceneChanged;
                    SceneManager.activeSceneChanged += OnActiveSceneChanged;
                }
            }
        }

        private void OnActiveSceneChanged(Scene oldActiveScene, Scene newActiveScene)
        {
            if (newActiveScene.name == LOCATION_SCENE_NAME)
            {
                SceneManager.activeSceneChanged -= OnActiveSceneChanged;
                // Clear removes any bubble or pointer left from an earlier pass before preparing
                // again.
                Clear();
                Preparations();
            }
        }

        private void Preparations()
        {
            AddListenerOnActiveSceneChanged(LOCATION_SCENE_NAME);

            InputUtility.LockSpecialUi();

            _ui = UnityEngine.Object.FindObjectOfType<LocationUI>();
            Show();
        }

        private void OnToyInteractionFinish(ToyController toy)
        {
            // Interactions with any other decor id are ignored, and the listener stays attached.
            if (toy != null && toy.DecorId == 36)
            {
                _toyInteractionFinished = true;
                ToyController.OnToyInteractionEnd -= OnToyInteractionFinish;
                Preparations();
            }
        }

        protected override void Show()
        {
            Debug.Log("PlayToEarnMoney4 show!");

            bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
            bubble.MoveToSide(_data.bubbleSide);

            // Two paths lead to CompletePart1, a pressed click and the ten-second coroutine
            // started next; DoPart2 stops the coroutine once it is reached.
            utility.WaitForAnyClick(CompletePart1, TutorialUtility.WaitForClickType.onDown);
            _coroutine = MainBehavior.Instance.StartCoroutine(CompletePart1Enumerator());
        }

        private void CompletePart1()
        {
            Debug.Log("PlayToEarnMoney4 Part1 complete!");

            if (bubble != null)
            {
                bubble.Close();
            }

            // If the UI is hidden, DoPart2 waits for its show animation to end; the handler is
            // removed first so that it is never attached twice.
            if (_ui.IsUiVisible)
            {
                DoPart2();
            }
            else
            {
                Debug.Log("PlayToEarnMoney4 UI not VISIBLE!!!!");
                _ui.OnShowAnimDone -= DoPart2;
                _ui.OnShowAnimDone += DoPart2;
                _ui.ShowUI();
                _ui.ShowUI();
            }
        }

        private IEnumerator CompletePart1Enumerator()
        {
            yield return new WaitForSeconds(10);
            CompletePart1();
        }

        private void DoPart2()
        {
            Debug.Log("PlayToEarnMoney4 do part 2");
            // The coroutine may already have fired or may still be waiting; stopping it here
            // prevents a later second call to CompletePart1.
            if (_coroutine != null)
            {
                MainBehavior.Instance.StopCoroutine(_coroutine);
            }

            _ui.OnShowAnimDone -= DoPart2;
            DoPart3();
        }

        private void DoPart3()
        {
            Debug.Log("PlayToEarnMoney4 do part 3");
            // The null check prevents a second arrow and a second click listener when part 3 is
            // reached again.
            if (_pointer == null)
            {
                GameObject uiElement = GameObject.Find(_data.uiElementName);

                _pointer = utility.PointArrowToUiElement(uiElement, _data.pointerTargetSide, ObjectFlipMode.Right, ObjectPositionMode.Close);
                if (utility != null)
                {
                    utility.WaitForButtonClick(uiElement.transform.GetComponentInChildren<Button>(), Complete);
                }
            }

            // Special UI is unlocked only after the arrow and the click wait are in place, so the
            // PlayButton press is possible from here on.
            InputUtility.UnlockSpecialUi();
        }

        public override void Complete()
        {
            // Clear is shared with OnActiveSceneChanged, so both paths close the bubble and
            // destroy the arrow in the same way.
            Clear();

            base.Complete();
        }

        private void Clear()
        {
            if (_pointer != null && _pointer.gameObject != null)
            {
                UnityEngine.Object.Destroy(_pointer.gameObject);
            }

            if (bubble != null)
            {
                bubble.Close();
            }
        }

        protected override void OnWindowShow(WindowController windowController)
        {
            base.OnWindowShow(windowController);

            // The arrow is hidden while another window is shown and reactivated when all windows
            // close.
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
