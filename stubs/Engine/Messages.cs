// Stand-in for Unity's message dispatch: Awake, Start, Update... found by name through reflection, private ones included (engine not rebuilt).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<(Type, string, int), MethodInfo> _cache = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>The most derived instance method of that name taking argCount parameters (-1: 0 or 1).</summary>
        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (_cache.TryGetValue(key, out var found))
                return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                        continue;
                    var n = m.GetParameters().Length;
                    if (argCount < 0 ? n <= 1 : n == argCount)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                    break;
            }
            _cache[key] = found;
            return found;
        }

        /// <summary>Calls a parameterless message; an exception is logged and ends only this call.</summary>
        internal static bool Send(Object target, string name)
        {
            var m = Find(target.GetType(), name, 0);
            if (m == null)
                return false;
            var result = Call(target, m, null);
            if (result is IEnumerator routine && target is MonoBehaviour mb)
                Coroutines.Start(mb, routine, name);
            return true;
        }

        internal static bool Send(Object target, string name, object arg)
        {
            var m = Find(target.GetType(), name, 1);
            if (m == null)
                return Send(target, name);
            // The return value is dropped, so a one-argument message written as a coroutine never
            // runs its body; Unity runs such messages, OnCollisionEnter for one, as coroutines.
            Call(target, m, new[] { arg });
            return true;
        }

        /// <summary>SendMessage: a method of that name with no parameter, or one taking the value.</summary>
        internal static bool SendWithValue(MonoBehaviour target, string name, object value)
        {
            var m = Find(target.GetType(), name, -1);
            if (m == null)
                return false;
            var args = m.GetParameters().Length == 0 ? null : new[] { value };
            var result = Call(target, m, args);
            if (result is IEnumerator routine)
                Coroutines.Start(target, routine, name);
            return true;
        }

        internal static IEnumerator InvokeForEnumerator(MonoBehaviour target, string name, object value)
        {
            var m = Find(target.GetType(), name, -1);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
                return null;
            var args = m.GetParameters().Length == 0 ? null : new[] { value };
            return Call(target, m, args) as IEnumerator;
        }

        internal static object Call(Object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target);
            }
            return null;
        }
    }
}
