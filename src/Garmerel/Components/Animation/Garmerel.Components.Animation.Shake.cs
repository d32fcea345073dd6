/*
 * Jitters the object's local position around its starting spot for a set time, then puts it back
 * and disables itself. Execute starts a shake, Update moves the object every frameDivider-th
 * frame, and Pause and Resume freeze and continue it. Listeners on OnEnd hear when a shake
 * finishes.
 */
using System;
using UnityEngine;

namespace Garmerel.Components.Animation
{
    public class Shake : MonoBehaviour
    {
        public float force;
        public float duration = 2f;
        public int frameDivider = 20;

        public delegate void EndAction();
        public event EndAction OnEnd;

        private bool isShake;
        private float value = 1f; 

        private Vector3 startPosition;
        private int passedFrames;

        private bool isPause;
        
        private void Awake()
        {
            // Every jitter and the final reset use the position captured here, so later moves of
            // the object are overwritten while it shakes.
            startPosition = transform.localPosition;
        }

        private void Update()
        {
            ShakeListiner();
        }

        private void ShakeListiner()
        {
            // Pausing also stops passedFrames, so the step rhythm continues where it left off.
            if(isPause) return;

            if (isShake)
            {
                if (passedFrames % frameDivider == 0)
                {
                    if (value > 0)
                    {
                        // Resetting to the start before adding the random offset keeps offsets
                        // from piling up. For example, at 60 fps with duration 2 and frameDivider
                        // 20, each step subtracts about 0.167, so value runs out after six steps,
                        // about 120 frames or 2 seconds.
                        transform.localPosition = startPosition;

                        transform.localPosition = transform.localPosition + UnityEngine.Random.insideUnitSphere * force;
                        // Each move stands for frameDivider frames of elapsed time, so value
                        // runs out after about duration seconds.
                        value -= Time.deltaTime * frameDivider / duration;
                    }
                    else
                    {
                        transform.localPosition = startPosition;
                        isShake = false;

                        // Execute re-enables a finished Shake before it runs again.
                        this.enabled = false;
                      
                        if(OnEnd != null)
                        {
                            OnEnd();
                        }
                    }
                }
                passedFrames++;
            }
        }

        /// <summary>
        /// passedFrames is not reset, so the first move of a new shake may come up to frameDivider
        /// - 1 frames late.
        /// </summary>
        public void Execute()
        {
            value = 1f;
            isShake = true;
            this.enabled = true;
        }

        public void Pause()
        {
            isPause = true;
        }

        public void Resume()
        {
            isPause = false;
        }

    }
}
