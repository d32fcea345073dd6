/*
 * Animates the transform's local scale between two vectors along a curve, forward, in reverse or
 * back and forth until stopped. The public methods only set the timer and direction flags, and
 * every frame each of the three listeners checks those flags and moves the scale. Ping-pong takes
 * over from the plain forward and reverse listeners while it is active.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Garmerel.Components.Animation
{
    public class Scale : MonoBehaviour
    {
        [SerializeField] private Vector3 from;
        [SerializeField] private Vector3 to;
        [SerializeField] private bool autoPlay;
        [SerializeField] private bool reverse;
        [SerializeField] private bool pingPong;
        [SerializeField] private AnimationCurve curve;

        /// <summary>
        /// Seconds since the current pass began, used as the curve's input.
        /// </summary>
        private float timer;
        private bool isPlayForward;
        private bool isPlayReverse;
        private bool isPingPong;
        private bool isPingPongStopped;
        private Transform tr;

        private void Start()
        {
            tr = transform;

            if (autoPlay)
            {
                if(pingPong) PingPong();
                else if (reverse) Reverse();
                else Play();
            }
        }

        // Update is called once per frame
        void Update()
        {
            PlayListener();
            ReverseListener();
            PingPongListener();
        }

        private void PlayListener()
        {
            if(isPlayForward && !isPingPong)
            {
                float eval = curve.Evaluate(timer);
                tr.localScale = Vector3.Lerp(from, to, eval);
                timer += Time.deltaTime;

                // A pass ends when the curve's value reaches 0.95, not at a set time, so a curve
                // that never reaches 0.95 runs forever. The last frame leaves the scale at that
                // frame's blend and does not snap to the target. With a linear curve from 0 to 1
                // over one second, the pass ends near 0.95 s.
                if(eval >= 0.95f)
                {
                    timer = 0;
                    isPlayForward = false;
                }
            }
        }

        private void ReverseListener()
        {
            if (isPlayReverse && !isPingPong)
            {
                float eval = curve.Evaluate(timer);
                tr.localScale = Vector3.Lerp(to, from, eval);
                timer += Time.deltaTime;

                if (eval >= 0.95f)
                {
                    timer = 0;
                    isPlayReverse = false;
                }
            }
        }

        private void PingPongListener()
        {
            if (isPingPong)
            {
                // StopPingPong only raises this flag; the stop lands on the next frame, which
                // resets the scale to from and clears the ping-pong state.
                if (isPingPongStopped)
                {
                    timer = 0;
                    isPingPong = false;
                    isPingPongStopped = false;
                    tr.localScale = from;
                    return;
                }

                // The curve is read before the timer advances, so each pass starts at curve value
                // 0.
                float eval = curve.Evaluate(timer);
                timer += Time.deltaTime;

                if (isPlayForward)
                {
                    tr.localScale = Vector3.Lerp(from, to, eval);

                    if (eval >= 0.95f)
                    {
                        timer = 0;
                        isPlayForward = false;
                        isPlayReverse = true;
                    }
                }
                else if(isPlayReverse)
                {
                    tr.localScale = Vector3.Lerp(to, from, eval);

                    if (eval >= 0.95f)
                    {
                        timer = 0;
                        isPlayForward = true;
                        isPlayReverse = false;
                    }
                }
            }
        }

        /// <summary>
        /// While ping-pong is active, Play and Reverse only change the direction it is currently
        /// running.
        /// </summary>
        public void Play()
        {
            timer = 0;
            isPlayForward = true;
            isPlayReverse = false;
        }

        public void Reverse()
        {
            timer = 0;
            isPlayForward = false;
            isPlayReverse = true;
        }

        public void PingPong()
        {
            timer = 0;
            isPlayForward = true;
            isPlayReverse = false;
            isPingPong = true;
            isPingPongStopped = false;
        }

        public void StopPingPong()
        {
            isPingPongStopped = true;
            isPlayForward = false;
            isPlayReverse = false;
        }
    }
}
