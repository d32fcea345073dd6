// Stand-in for Unity's animation types: Animator (parameters kept; states move only through a host-given controller),
// AnimatorStateInfo, StateMachineBehaviour, RuntimeAnimatorController, Animation, AnimationClip, AnimationCurve (engine not rebuilt).
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Animations;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Trigger = 9
    }

    public enum AnimatorUpdateMode
    {
        Normal,
        UnscaledTime
    }

    /// <summary>How a host-given controller's transition tests its parameter.</summary>
    public enum AnimatorConditionMode
    {
        If = 1,
        IfNot = 2,
        Greater = 3,
        Less = 4,
        Equals = 6,
        NotEqual = 7
    }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal int m_Name;
        internal float m_NormalizedTime;
        internal float m_Length;
        internal float m_Speed;
        internal bool m_Loop;
        internal int m_Tag;
        internal string m_StateName;

        public int fullPathHash { get { return m_FullPath; } }
        public float normalizedTime { get { return m_NormalizedTime; } }

        public bool IsName(string name)
        {
            var h = Animator.StringToHash(name);
            return h == m_FullPath || h == m_Name;
        }
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public class Motion : Object
    {
    }

    public sealed class AnimationClip : Motion
    {
    }

    public sealed class AnimationEvent
    {
        public string stringParameter { get; set; } = string.Empty;
        public int intParameter { get; set; }
    }

    /// <summary>
    /// Stands in for a controller asset. The host describes it: states (name, length in seconds, loop, StateMachineBehaviours),
    /// the default state, and transitions driven by parameters or by the end of a state.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        internal sealed class State
        {
            public string Name;
            public float Length = 1f;
            public bool Loop = true;
            public string Tag = string.Empty;
            public readonly List<StateMachineBehaviour> Behaviours = new List<StateMachineBehaviour>();
        }

        internal sealed class Transition
        {
            public string From;
            public string To;
            public string Parameter;
            public AnimatorConditionMode Mode;
            public float Threshold;
            public bool OnExit;
        }

        internal readonly List<State> m_states = new List<State>();
        internal readonly List<Transition> m_transitions = new List<Transition>();
        internal readonly List<AnimatorControllerParameter> m_parameters = new List<AnimatorControllerParameter>();

        /// <summary>The state entered when the Animator starts (default: the first state added).</summary>
        public string defaultState { get; set; }

        public RuntimeAnimatorController AddState(string name, float length = 1f, bool loop = true, params StateMachineBehaviour[] behaviours)
        {
            var s = FindState(name);
            if (s == null)
            {
                s = new State { Name = name };
                m_states.Add(s);
            }
            s.Length = length > 0f ? length : 1f;
            s.Loop = loop;
            if (behaviours != null)
                s.Behaviours.AddRange(behaviours);
            if (defaultState == null)
                defaultState = name;
            return this;
        }

        public RuntimeAnimatorController AddParameter(string name, AnimatorControllerParameterType type)
        {
            m_parameters.Add(new AnimatorControllerParameter { name = name, type = type });
            return this;
        }

        /// <summary>A transition from a state (null: from any state) to another when the parameter meets the condition.</summary>
        public RuntimeAnimatorController AddTransition(string from, string to, string parameter, AnimatorConditionMode mode, float threshold = 0f)
        {
            if (FindState(to) == null)
                AddState(to);
            m_transitions.Add(new Transition { From = from, To = to, Parameter = parameter, Mode = mode, Threshold = threshold });
            return this;
        }

        /// <summary>A transition taken when the state has played once (normalizedTime reaches 1).</summary>
        public RuntimeAnimatorController AddExitTransition(string from, string to)
        {
            if (FindState(to) == null)
                AddState(to);
            m_transitions.Add(new Transition { From = from, To = to, OnExit = true });
            return this;
        }

        internal State FindState(string name)
        {
            if (name == null)
                return null;
            var hash = Animator.StringToHash(name);
            foreach (var s in m_states)
            {
                if (s.Name == name || Animator.StringToHash(s.Name) == hash || Animator.StringToHash("Base Layer." + s.Name) == hash)
                    return s;
            }
            return null;
        }

        internal State FindState(int hash)
        {
            foreach (var s in m_states)
            {
                if (Animator.StringToHash(s.Name) == hash || Animator.StringToHash("Base Layer." + s.Name) == hash)
                    return s;
            }
            return null;
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, AnimatorControllerPlayable controller) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, AnimatorControllerPlayable controller) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, AnimatorControllerPlayable controller) { }
    }

    public class Animator : Behaviour
    {
        private static readonly List<Animator> _all = new List<Animator>();
        private static readonly uint[] CrcTable = MakeCrcTable();

        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, int> _ints = new Dictionary<string, int>();
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        private readonly HashSet<string> _triggers = new HashSet<string>();
        private RuntimeAnimatorController _controller;
        [NonSerialized]
        private RuntimeAnimatorController.State _state;
        [NonSerialized]
        private float _normalizedTime;

        public Animator()
        {
            _all.Add(this);
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return _controller; }
            set
            {
                _controller = value;
                _state = null;
                if (value != null)
                    EnterState(value.FindState(value.defaultState), 0f);
            }
        }

        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get; set; }

        /// <summary>Unity's hash of a state or parameter name (CRC-32).</summary>
        public static int StringToHash(string name)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in Encoding.UTF8.GetBytes(name ?? string.Empty))
                crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return (int)(crc ^ 0xFFFFFFFFu);
        }

        private static uint[] MakeCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        // ---- parameters ----

        public void SetBool(string name, bool value) { _bools[name] = value; }
        /// <summary>
        /// Parameters need no declaration in this stub: any name is stored and read back, and an
        /// unset name reads as false, 0 or 0f. Unity logs a warning for a parameter name the
        /// controller lacks.
        /// </summary>
        public bool GetBool(string name) { bool v; return _bools.TryGetValue(name, out v) && v; }
        public void SetInteger(string name, int value) { _ints[name] = value; }
        public int GetInteger(string name) { int v; return _ints.TryGetValue(name, out v) ? v : 0; }
        public void SetFloat(string name, float value) { _floats[name] = value; }
        public float GetFloat(string name) { float v; return _floats.TryGetValue(name, out v) ? v : 0f; }
        public void SetTrigger(string name) { _triggers.Add(name); }
        public void ResetTrigger(string name) { _triggers.Remove(name); }

        // ---- states ----

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // The layerIndex argument is ignored here because the stub keeps one state for the
            // whole Animator. Unity answers for the given layer.
            return MakeInfo(_state, _normalizedTime);
        }

        private static AnimatorStateInfo MakeInfo(RuntimeAnimatorController.State s, float time)
        {
            if (s == null)
                return new AnimatorStateInfo { m_Speed = 1f };
            return new AnimatorStateInfo
            {
                m_FullPath = StringToHash("Base Layer." + s.Name),
                m_Name = StringToHash(s.Name),
                m_NormalizedTime = time,
                m_Length = s.Length,
                m_Speed = 1f,
                m_Loop = s.Loop,
                m_Tag = StringToHash(s.Tag),
                m_StateName = s.Name
            };
        }

        /// <summary>Switches to the state at once when the controller has it (a controller with no states takes any name).</summary>
        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }

        /// <summary>
        /// The layer argument is ignored in this stub. Unity uses it to pick the layer, and -1
        /// means the first layer that has the state.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (_controller == null)
                return;
            var s = _controller.FindState(stateName);
            if (s == null && _controller.m_states.Count == 0 && !string.IsNullOrEmpty(stateName))
            {
                _controller.AddState(stateName);
                s = _controller.FindState(stateName);
            }
            if (s == null)
            {
                Debug.LogWarning("Animator.GotoState: State could not be found");
                return;
            }
            EnterState(s, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            if (_controller == null)
                return;
            var s = _controller.FindState(stateNameHash);
            if (s == null)
            {
                Debug.LogWarning("Animator.GotoState: State could not be found");
                return;
            }
            EnterState(s, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
        }

        /// <summary>
        /// Empty in this stub. Unity's StopPlayback leaves the Animator's playback mode.
        /// </summary>
        public void StopPlayback() { }

        /// <summary>Advances the state machine by deltaTime seconds, as the engine does each frame.</summary>
        public void Update(float deltaTime)
        {
            Step(deltaTime);
        }

        private void EnterState(RuntimeAnimatorController.State next, float time)
        {
            var old = _state;
            if (old != null)
            {
                var info = MakeInfo(old, _normalizedTime);
                foreach (var b in old.Behaviours.ToArray())
                    CallBehaviour(() =>
                    {
                        b.OnStateExit(this, info, 0);
                        b.OnStateExit(this, info, 0, default(AnimatorControllerPlayable));
                    });
            }
            _state = next;
            _normalizedTime = time;
            if (next != null)
            {
                var info = MakeInfo(next, time);
                foreach (var b in next.Behaviours.ToArray())
                    CallBehaviour(() =>
                    {
                        b.OnStateEnter(this, info, 0);
                        b.OnStateEnter(this, info, 0, default(AnimatorControllerPlayable));
                    });
            }
        }

        private static void CallBehaviour(Action call)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void Step(float deltaTime)
        {
            if (_controller == null)
                return;
            if (_state == null)
            {
                EnterState(_controller.FindState(_controller.defaultState), 0f);
                if (_state == null)
                    return;
            }
            var previousTime = _normalizedTime;
            _normalizedTime += deltaTime * speed / _state.Length;
            if (!_state.Loop && _normalizedTime > 1f && previousTime > 1f)
                _normalizedTime = Math.Max(previousTime, 1f);
            foreach (var t in _controller.m_transitions)
            {
                if (t.From != null && t.From != _state.Name)
                    continue;
                if (t.From == null && t.To == _state.Name)
                    continue;
                if (!Holds(t))
                    continue;
                if (t.Parameter != null && _triggers.Contains(t.Parameter))
                    _triggers.Remove(t.Parameter);
                // Transitions here are instant with no blend, and only the first matching
                // transition in list order is taken. Unity blends over the transition's duration.
                EnterState(_controller.FindState(t.To), 0f);
                return;
            }
            var current = MakeInfo(_state, _normalizedTime);
            foreach (var b in _state.Behaviours.ToArray())
                CallBehaviour(() =>
                {
                    b.OnStateUpdate(this, current, 0);
                    b.OnStateUpdate(this, current, 0, default(AnimatorControllerPlayable));
                });
        }

        private bool Holds(RuntimeAnimatorController.Transition t)
        {
            if (t.OnExit)
                return _normalizedTime >= 1f;
            var p = t.Parameter;
            switch (t.Mode)
            {
                case AnimatorConditionMode.If:
                    return GetBool(p) || _triggers.Contains(p);
                case AnimatorConditionMode.IfNot:
                    return !GetBool(p);
                case AnimatorConditionMode.Greater:
                    return _ints.ContainsKey(p) ? GetInteger(p) > t.Threshold : GetFloat(p) > t.Threshold;
                case AnimatorConditionMode.Less:
                    return _ints.ContainsKey(p) ? GetInteger(p) < t.Threshold : GetFloat(p) < t.Threshold;
                case AnimatorConditionMode.Equals:
                    return GetInteger(p) == (int)t.Threshold;
                case AnimatorConditionMode.NotEqual:
                    return GetInteger(p) != (int)t.Threshold;
            }
            return false;
        }

        /// <summary>Run by the frame loop after the coroutines: every enabled Animator of an active object advances.</summary>
        internal static void UpdateAll()
        {
            foreach (var a in _all.ToArray())
            {
                if (a.m_destroyed)
                {
                    _all.Remove(a);
                    continue;
                }
                if (a.enabled && a.m_gameObject != null && a.m_gameObject.m_live)
                    a.Step(a.updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
            }
        }
    }

    public sealed class AnimationState
    {
        public string name { get; set; }
        public AnimationClip clip { get; set; }
    }

    /// <summary>Legacy Animation: clips by name; playing lasts the clip's length in game time.</summary>
    public sealed class Animation : Behaviour, System.Collections.IEnumerable
    {
        private readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();

        public AnimationClip clip { get; set; }

        public bool Play()
        {
            return clip != null ? Play(clip.name) : Play(string.Empty);
        }

        public bool Play(string animation)
        {
            // Plays nothing and always returns true in this stub. Unity returns false when no
            // animation of that name can be played.
            return true;
        }

        /// <summary>
        /// Empty in this stub. Unity's Stop halts every playing animation of the component.
        /// </summary>
        public void Stop() { }

        public System.Collections.IEnumerator GetEnumerator()
        {
            // Nothing ever fills _states, so this enumeration is always empty in this stub. Unity
            // enumerates the AnimationState of each clip added to the component.
            return _states.Values.GetEnumerator();
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// A public field here, so editing an element of keys changes the curve. Unity's keys is a
        /// property whose getter returns a copy of the keys.
        /// </summary>
        public Keyframe[] keys;

        public AnimationCurve()
        {
            keys = new Keyframe[0];
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys ?? new Keyframe[0];
        }

        /// <summary>Hermite interpolation between the keys (clamped outside them).</summary>
        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0)
                return 0f;
            if (keys.Length == 1 || time <= keys[0].time)
                return keys[0].value;
            var last = keys[keys.Length - 1];
            if (time >= last.time)
                return last.value;
            for (var i = 1; i < keys.Length; i++)
            {
                var k1 = keys[i];
                if (time > k1.time)
                    continue;
                var k0 = keys[i - 1];
                var dt = k1.time - k0.time;
                if (dt <= 0f)
                    return k1.value;
                var t = (time - k0.time) / dt;
                var t2 = t * t;
                var t3 = t2 * t;
                var m0 = float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent) ? float.NaN : k0.outTangent * dt;
                var m1 = k1.inTangent * dt;
                if (float.IsNaN(m0))
                    return k0.value;
                return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * m1;
            }
            return last.value;
        }
    }
}

namespace UnityEngine.Animations
{
    public struct AnimatorControllerPlayable
    {
    }
}
