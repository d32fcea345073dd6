/*
 * Drives the opacity of an optional CanvasGroup and SpriteRenderer from one AnimationCurve,
 * sampled at a timer that advances by frame time. FadeIn, FadeOut and PingPong each reset the
 * timer and set mode flags. Update runs every listener, but only the one whose flag is set acts.
 * Start begins a ping-pong loop, which runs until StopPingPong, and the next frame applies that
 * stop.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Garmerel.Components.Animation
{
	public class Alpha : MonoBehaviour
	{
		[SerializeField] private AnimationCurve fadeOutCurve;
		[SerializeField] private CanvasGroup canvasGroup;
		[SerializeField] private SpriteRenderer spriteRenderer;

		[SerializeField] private AnimationType onPingPongEnd;

		public enum AnimationType {
			FadeIn,
			FadeOut,
		}

		private float timer;

		private bool isFadeOut;
		private bool isFadeIn;
		private bool isPingPong;
		private bool isPingPongStopped;

		private float alpha;

		void Start()
		{
			PingPong();
		}

		void Update()
		{
			FadeInListener();
			FadeOutListener();
			PingPongListener();
		}

		private void FadeInListener()
		{
			if (isFadeIn) {
				// Fade-in mirrors the curve. With a curve going from 1 to 0, alpha rises from 0 to
				// 1, and the fade ends once it reaches 1.
				alpha = 1f - fadeOutCurve.Evaluate (timer);
				if (canvasGroup != null) {
					canvasGroup.alpha = alpha;
				}
				if (spriteRenderer != null) {
					spriteRenderer.color = new UnityEngine.Color (spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, alpha);
				}
				timer += Time.deltaTime;

				if (alpha >= 1) {
					timer = 0;
					isFadeIn = false;
				}
			}
		}

		private void FadeOutListener()
		{
			if (isFadeOut) {
				alpha = fadeOutCurve.Evaluate (timer);
				if (canvasGroup != null) {
					canvasGroup.alpha = alpha;
				}
				if (spriteRenderer != null) {
					spriteRenderer.color = new UnityEngine.Color (spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, alpha);
				}
				timer += Time.deltaTime;

				// The fade ends only when the curve evaluates to 0 or less.
				if (alpha <= 0) {
					timer = 0;
					isFadeOut = false;
				}
			}
		}

		private void PingPongListener()
		{
			if (isPingPong) {
				// A stop request resets the timer and shows the curve's value at 0 before
				// ping-pong turns off.
				if (isPingPongStopped) {
					timer = 0;
					isPingPong = false;
					isPingPongStopped = false;
					alpha = fadeOutCurve.Evaluate (timer);
					if (canvasGroup != null) {
						canvasGroup.alpha = alpha;
					}
					if (spriteRenderer != null) {
						spriteRenderer.color = new UnityEngine.Color (spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, alpha);
					}
				} else {
					alpha = fadeOutCurve.Evaluate (timer);
					if (canvasGroup != null) {
						canvasGroup.alpha = alpha;
					}
					if (spriteRenderer != null) {
						spriteRenderer.color = new UnityEngine.Color (spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, alpha);
					}
					timer += Time.deltaTime;
					// Restarting the timer when alpha reaches 0 replays the curve from its start,
					// so the curve alone shapes each loop.
					if (alpha <= 0) {
						timer = 0;
					}
				}
			}
		}

		/// <summary>
		/// Turns off ping-pong and fade-out, so only FadeInListener acts from the next Update.
		/// </summary>
		public void FadeIn(Action action = null)
		{
			timer = 0f;
			isPingPong = false;
			isFadeOut = false;
			isFadeIn = true;
		}

		public void FadeOut(Action action = null)
		{
			timer = 0f;
			isPingPong = false;
			isFadeIn = false;
			isFadeOut = true;
		}

		public void PingPong()
		{
			timer = 0f;
			isFadeIn = false;
			isFadeOut = false;
			isPingPong = true;
			isPingPongStopped = false;
		}

		public void StopPingPong()
		{
			isPingPongStopped = true;
		}
	}
}
