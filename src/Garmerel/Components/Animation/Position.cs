/*
 * Moves this transform's local position between startPosition and endPosition along an
 * AnimationCurve, sampled at a timer that advances by frame time. Play moves from start to end
 * once, Reverse from end to start once, and PingPong alternates until StopPingPong. The next
 * Update then returns the object to startPosition. Start caches the transform and, when autoPlay
 * is set, begins one mode, with ping-pong taking precedence over reverse.
 */
using UnityEngine;

namespace Garmerel.Components.Animation
{
	public class Position : MonoBehaviour
	{
		[SerializeField] private Vector3 startPosition;
		[SerializeField] private Vector3 endPosition;

		[SerializeField] private bool autoPlay;
		[SerializeField] private bool reverse;
		[SerializeField] private bool pingPong;
		[SerializeField] private AnimationCurve curve;

		float timer;

		bool isPlayForward;
		bool isPlayReverse;
		bool isPingPong;
		bool isPingPongStopped;

		Transform tr;

		void Start ()
		{
			// Unity runs Start before the first Update, so the listeners can rely on this cache.
			this.tr = this.transform;

			if (this.autoPlay) {
				if (this.pingPong) {
					this.PingPong ();
				} else if (this.reverse) {
					this.Reverse ();
				} else {
					this.Play ();
				}
			}
		}

		void Update ()
		{
			this.PlayListener ();
			this.ReverseListener ();
			this.PingPongListener ();
		}

		private void PlayListener ()
		{
			if (this.isPlayForward && !this.isPingPong) {
				float time = this.curve.Evaluate (this.timer);
				this.tr.localPosition = Vector3.Lerp (this.startPosition, this.endPosition, time);
				this.timer += Time.deltaTime;

				// Finishing at a curve value of 0.95 leaves the object short of its target, 95% of
				// the way with a linear curve.
				if (time >= 0.95f) {
					this.timer = 0;
					this.isPlayForward = false;
				}
			}
		}

		private void ReverseListener ()
		{
			if (this.isPlayReverse && !this.isPingPong) {
				float time = this.curve.Evaluate (this.timer);
				this.tr.localPosition = Vector3.Lerp (this.endPosition, this.startPosition, time);
				this.timer += Time.deltaTime;

				if (time >= 0.95f) {
					this.timer = 0;
					this.isPlayReverse = false;
				}
			}
		}

		private void PingPongListener ()
		{
			if (this.isPingPong) {
				if (this.isPingPongStopped) {
					this.timer = 0;
					this.isPingPong = false;
					this.isPingPongStopped = false;
					this.tr.localPosition = this.startPosition;
				} else {
					float time = this.curve.Evaluate (this.timer);
					this.timer += Time.deltaTime;

					// Each leg resets the timer and flips the direction flags, so forward and
					// reverse alternate until stopped.
					if (this.isPlayForward) {
						this.tr.localPosition = Vector3.Lerp (this.startPosition, this.endPosition, time);

						if (time >= 0.95f) {
							this.timer = 0;
							this.isPlayForward = false;
							this.isPlayReverse = true;
						}
					} else if (this.isPlayReverse) {
						this.tr.localPosition = Vector3.Lerp (this.endPosition, this.startPosition, time);

						if (time >= 0.95f) {
							this.timer = 0;
							this.isPlayForward = true;
							this.isPlayReverse = false;
						}
					}
				}
			}
		}

		public void Play ()
		{
			this.timer = 0;
			this.isPlayForward = true;
			this.isPlayReverse = false;
		}

		public void Reverse ()
		{
			this.timer = 0;
			this.isPlayForward = false;
			this.isPlayReverse = true;
		}

		public void PingPong ()
		{
			// Ignored while already looping, so a second call does not reset the current leg.
			if (this.isPingPong)
				return;

			this.timer = 0;
			this.isPlayForward = true;
			this.isPlayReverse = false;
			this.isPingPong = true;
			this.isPingPongStopped = false;
		}

		public void StopPingPong ()
		{
			// Clearing the direction flags halts motion at once, and the reset to startPosition
			// waits for the next Update.
			this.isPingPongStopped = true;
			this.isPlayForward = false;
			this.isPlayReverse = false;
		}
	}
}
