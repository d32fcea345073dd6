/*
 * Prompts the player to press the level start window's StartButton while three boost buttons are
 * made non-interactive. Init disables LevelStartBoostButton_3, _2 and _8 when they are present,
 * listens for the window being closed by its button, and shows a bubble and a very close arrow at
 * StartButton. Pressing StartButton completes the step, while closing the window instead restarts
 * this step and starts BallHelper.
 */
using UnityEngine;
using UnityEngine.UI;

public class StartWithBallHelper : TutorialStep
    {
        private ClickData _data;

        private UiPointerController _pointer;

        public StartWithBallHelper(int levelId) : base(levelId, TutorialScene.Unknow)
        {
        }
        
        protected override void Init()
        {
            saveStep = false;

            _data = new ClickData()
            {
                showHider = false,
                bubbleText = Localization.Instance.locale.tutorial.location.startWithBallHelper,
                bubbleSide = ObjectSide.Top,
                uiElementName = "StartButton"
            };

            GameObject ball = GameObject.Find("LevelStartBoostButton_3");
            GameObject bird = GameObject.Find("LevelStartBoostButton_2");
            GameObject token = GameObject.Find("LevelStartBoostButton_8");
            // Each button is changed only if it is found, so a missing boost button is simply
            // skipped.
            if (ball != null)
            {
                ball.GetComponent<Button>().interactable = false;
            }
            if (bird != null)
            {
                bird.GetComponent<Button>().interactable = false;
            }
            if (token != null)
            {
                token.GetComponent<Button>().interactable = false;
            }
            // Both Complete and OnAllWindowsClosed remove this handler, so it runs at most once
            // for this subscription.
            LevelStartWindow.OnCloseByButton += OnAllWindowsClosed;
            Show();
        }

        protected override void Show()
        {
            GameObject uiElement = GameObject.Find(_data.uiElementName);
            if (uiElement == null)
            {
                // With no StartButton the step ends immediately, which also drops the close
                // handler.
                Complete();
                return;
            }

            // The bubble uses the startWithHelpers locale entry; of _data, only uiElementName is
            // read in Show.
            string text = Localization.Instance.locale.tutorial.location.startWithHelpers;

            bubble = WindowsManager.Instance.ShowTutorialBubble(text);
            bubble.MoveToSide(ObjectSide.Top);

            _pointer = utility.PointArrowToUiElement(uiElement, ObjectSide.LowerLeft, ObjectFlipMode.Right, ObjectPositionMode.VeryClose);

            if (utility != null)
            {
                utility.WaitForButtonClick(uiElement.transform.GetComponentInChildren<Button>(), Complete);
            }
        }

        public override void Complete()
        {
            LevelStartWindow.OnCloseByButton -= OnAllWindowsClosed;

            if (bubble != null)
            {
                bubble.Close();
            }

            if (_pointer != null && _pointer.gameObject != null)
            {
                UnityEngine.Object.Destroy(_pointer.gameObject);
            }

            base.Complete();
        }
        protected void OnAllWindowsClosed()
        {
            // RestartStep runs first; the bubble and pointer are then destroyed directly rather
            // than closed.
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

            // The step started after the restart is BallHelper, not this class.
            TutorialManager.Instance.StartStep<BallHelper>(UserTutorialData.EStory.MainStory);
        }
    }
