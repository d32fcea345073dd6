/*
 * Animates the color of an optional Image and SpriteRenderer between from and to, using an
 * AnimationCurve sampled at a frame-time timer as the Lerp factor. Play runs from to to once,
 * Reverse runs to to from once, and PingPong alternates until StopPingPong. The next Update
 * applies that stop by snapping back to from. When _autoPlay is set, Start launches one mode, with
 * ping-pong taking precedence over reverse.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garmerel.Components.Animation
{
	public class Color : MonoBehaviour
	{
		[SerializeField] private Image _image;
		[SerializeField] private SpriteRenderer _sprite;

		[SerializeField] public UnityEngine.Color from;
		[SerializeField] public UnityEngine.Color to;
		/// <summary>
		/// When set, ping-pong starts from transparent black instead of from.
		/// </summary>
		[SerializeField] public bool startFromZero;

		[SerializeField] private bool _autoPlay;
		[SerializeField] private bool _reverse;
		[SerializeField] private bool _pingPong;
		[SerializeField] private AnimationCurve _curve;

		float _timer;

		bool _isPlayForward;
		bool _isPlayReverse;
		bool _isPingPong;
		bool _isPingPongStopped;

		UnityEngine.Color _fromColor;
		UnityEngine.Color _toColor;

		void Start ()
		{
			if (_autoPlay) {
				if (_pingPong) {
					PingPong ();
				} else if (_reverse) {
					Reverse ();
				} else {
					Play ();
				}
			}
		}

		void Update()
		{
			PlayListener ();
			ReverseListener ();
			PingPongListener ();
		}

		private void PlayListener ()
		{
			// The !_isPingPong guard keeps this listener idle while ping-pong reuses the same
			// direction flags.
			if (_isPlayForward && !_isPingPong) {
				float time = _curve.Evaluate (_timer);
				UnityEngine.Color color = UnityEngine.Color.Lerp (_fromColor, _toColor, time);
				if(_image != null) _image.color = color;
				if(_sprite != null) _sprite.color = color;
				_timer += Time.deltaTime;

				// A run ends once the curve reaches 0.95, not 1, so the last color is the Lerp at
				// that sample rather than exactly the target. With a linear curve from 0 to 1,
				// this takes about 0.95 seconds.
				if (time >= 0.95f) {
					_timer = 0;
					_isPlayForward = false;
				}
			}
		}

		private void ReverseListener ()
		{
			if (_isPlayReverse && !_isPingPong) {
				float time = _curve.Evaluate (_timer);
				UnityEngine.Color color = UnityEngine.Color.Lerp (_toColor, _fromColor, time);
				if(_image != null) _image.color = color;
				if(_sprite != null) _sprite.color = color;
				_timer += Time.deltaTime;

				if (time >= 0.95f) {
					_timer = 0;
					_isPlayReverse = false;
				}
			}
		}

		private void PingPongListener ()
		{
			if (_isPingPong) {
				if (_isPingPongStopped) {
					_timer = 0;
					_isPingPong = false;
					_isPingPongStopped = false;
					// Stopping snaps to the serialized from, not _fromColor, so with startFromZero
					// the final color differs from the loop's start.
					if (_image != null) _image.color = from;
					if (_sprite != null) _sprite.color = from;
				} else {
					float time = _curve.Evaluate (_timer);
					_timer += Time.deltaTime;

					if (_isPlayForward) {
						UnityEngine.Color color = UnityEngine.Color.Lerp (_fromColor, _toColor, time);
						if (_image != null) _image.color = color;
						if (_sprite != null) _sprite.color = color;

						if (time >= 0.95f) {
							_timer = 0;
							_isPlayForward = false;
							_isPlayReverse = true;
						}
					} else if (_isPlayReverse) {
						UnityEngine.Color color = UnityEngine.Color.Lerp (_toColor, _fromColor, time);
						if (_image != null)
							_image.color = color;
						if (_sprite != null)
							_sprite.color = color;
						
						if (time >= 0.95f) {
							_timer = 0;
							_isPlayForward = true;
							_isPlayReverse = false;
						}
					}
				}
			}
		}

		public void Play ()
		{
			_fromColor = from;
			_toColor = to;
			_timer = 0f;
			_isPlayForward = true;
			_isPlayReverse = false;
		}

		public void Reverse ()
		{
			_fromColor = from;
			_toColor = to;
			_timer = 0f;
			_isPlayForward = false;
			_isPlayReverse = true;
		}

		public void PingPong ()
		{
			// Calls made while already looping are ignored, so the loop does not restart.
			if (_isPingPong)
				return;
			
			_fromColor = startFromZero ? UnityEngine.Color.clear : from;
			_toColor = to;
			_timer = 0;
			_isPlayForward = true;
			_isPlayReverse = false;
			_isPingPong = true;
			_isPingPongStopped = false;
		}

		public void StopPingPong ()
		{
			_isPingPongStopped = true;
			_isPlayForward = false;
			_isPlayReverse = false;
		}
	}
}
