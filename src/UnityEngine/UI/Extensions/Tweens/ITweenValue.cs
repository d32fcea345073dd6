/*
 * Contract for a value driven by a tween percentage, with a duration and a time-scale setting.
 */
using UnityEngine;

namespace UnityEngine.UI.Extensions.Tweens
{
	internal interface ITweenValue
	{
		void TweenValue(float floatPercentage);
		bool ignoreTimeScale { get; }
		float duration { get; }
		bool ValidTarget();
		void Finished();
	}
}
