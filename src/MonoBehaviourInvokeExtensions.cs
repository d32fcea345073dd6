using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Delayed calls with a delegate instead of Unity's method name. The wait runs as a coroutine on
/// the receiver in game time, so the call is dropped when the receiver is destroyed or disabled
/// before the delay ends. Calls made on MainBehavior therefore survive scene changes.
/// </summary>
public static class MonoBehaviourInvokeExtensions
{
    public static void Invoke(this MonoBehaviour behaviour, float delay, Action action)
    {
        behaviour.StartCoroutine(InvokeRoutine(delay, action));
    }

    public static void Invoke<T>(this MonoBehaviour behaviour, float delay, Action<T> action, T arg)
    {
        behaviour.StartCoroutine(InvokeRoutine(delay, () => action(arg)));
    }

    public static void Invoke<T1, T2>(this MonoBehaviour behaviour, float delay, Action<T1, T2> action, T1 arg1, T2 arg2)
    {
        behaviour.StartCoroutine(InvokeRoutine(delay, () => action(arg1, arg2)));
    }

    /// <summary>
    /// The delay-first spelling of Unity's Invoke(methodName, time).
    /// </summary>
    public static void Invoke(this MonoBehaviour behaviour, float delay, string methodName)
    {
        behaviour.Invoke(methodName, delay);
    }

    private static IEnumerator InvokeRoutine(float delay, Action action)
    {
        // The action never runs inside the call that scheduled it, even with a zero delay.
        yield return new WaitForSeconds(delay);

        if (action != null)
        {
            action();
        }
    }
}
