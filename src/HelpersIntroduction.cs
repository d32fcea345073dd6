/*
 * Introduces three level-start boosts, ids 3, 2 and 8, once the start window for level LevelId has
 * finished its animation. Init tops each count up to at least three and waits for that window.
 * Show locks the current canvas, shows a bubble and three arrows at the matching
 * LevelStartBoostButton objects, and completes on the next released click. While another window is
 * open the arrows are hidden, and they come back when all windows close.
 */
using UnityEngine;

public class HelpersIntroduction : TutorialStep
    {
        private UiPointerController _pointer1;
        private UiPointerController _pointer2;
        private UiPointerController _pointer3;

        public HelpersIntroduction(int levelId) : base(levelId, TutorialScene.Unknow)
        {
        }
        
        protected override void Init()
        {
            // Top-up example: a count of 1 adds 3 - 1 = 2 to reach 3; a count of 3 or more adds
            // nothing.
            if (UserData.Instance.boost.GetCount(3) < 3)
            {
                UserData.Instance.boost.AddBoost(3, 3-UserData.Instance.boost.GetCount(3), true);
            }
            if (UserData.Instance.boost.GetCount(2) < 3)
            {
                UserData.Instance.boost.AddBoost(2, 3-UserData.Instance.boost.GetCount(2), true);
            }
            if (UserData.Instance.boost.GetCount(8) < 3)
            {
                UserData.Instance.boost.AddBoost(8, 3-UserData.Instance.boost.GetCount(8), true);
            }

            // Each of the three boosts is handled the same way, read again from UserData at the
            // moment of the top-up.
            saveStep = false;

            LevelStartWindow.OnAnimDone += DelayedStart;
        }
        
        private void DelayedStart(LevelLibItem levelLibItem)
        {
            // Animation events for other levels are skipped, and the handler stays subscribed
            // until the matching level appears.
            if (levelLibItem.order != LevelId)
            {
                return;
            }

            LevelStartWindow.OnAnimDone -= DelayedStart;
            Show();
        }

        protected override void Show()
        {
            // The lock is placed on the canvas that is current when Show runs; Complete unlocks
            // whichever canvas is current when it runs.
            InputUtility.LockUi(WindowsManager.Instance.GetCurrentCanvas());
            utility.WaitForAnyClick(Complete, TutorialUtility.WaitForClickType.onUp);

            string text = Localization.Instance.locale.tutorial.location.helpersIntroduction;

            bubble = WindowsManager.Instance.ShowTutorialBubble(text);
            bubble.MoveToSide(ObjectSide.Top);
            
            // Each arrow targets the button whose name suffix matches one of the boost ids topped
            // up in Init, and each is placed on a different side.
            _pointer1 = utility.PointArrowToUiElement(GameObject.Find("LevelStartBoostButton_3"),ObjectSide.LowerLeft, ObjectFlipMode.Right, ObjectPositionMode.Close);
            _pointer2 = utility.PointArrowToUiElement(GameObject.Find("LevelStartBoostButton_2"),ObjectSide.Bottom, ObjectFlipMode.Right, ObjectPositionMode.Close);
            _pointer3 = utility.PointArrowToUiElement(GameObject.Find("LevelStartBoostButton_8"),ObjectSide.LowerRight, ObjectFlipMode.Right, ObjectPositionMode.Close);
        }

        public override void Complete()
        {
            InputUtility.UnlockUi(WindowsManager.Instance.GetCurrentCanvas());

            if (bubble != null)
            {
                bubble.Close();
            }

            // Every pointer is checked separately, so any subset of them may be destroyed.
            if (_pointer1 != null && _pointer1.gameObject != null)
            {
                UnityEngine.Object.Destroy(_pointer1.gameObject);
            }
            if (_pointer2 != null && _pointer2.gameObject != null)
            {
                UnityEngine.Object.Destroy(_pointer2.gameObject);
            }
            if (_pointer3 != null && _pointer3.gameObject != null)
            {
                UnityEngine.Object.Destroy(_pointer3.gameObject);
            }

            base.Complete();
        }

        protected override void OnWindowShow(WindowController windowController)
        {
            base.OnWindowShow(windowController);

            // Arrows are only deactivated, not destroyed, so OnAllWindowsClosed can show them
            // again.
            if (_pointer1 != null)
            {
                _pointer1.gameObject.SetActive(false);
            }
            if (_pointer2 != null)
            {
                _pointer2.gameObject.SetActive(false);
            }
            if (_pointer3 != null)
            {
                _pointer3.gameObject.SetActive(false);
            }
        }

        protected override void OnAllWindowsClosed()
        {
            base.OnAllWindowsClosed();
            if(_pointer1 != null)
            {
                _pointer1.gameObject.SetActive(true);
            }
            if(_pointer2 != null)
            {
                _pointer2.gameObject.SetActive(true);
            }
            if (_pointer3 != null)
            {
                _pointer3.gameObject.SetActive(true);
            }
        }
    }
