// Stand-in for Unity's audio, particle and physics types (AudioSource, AudioClip, ParticleSystem, colliders, Physics):
// plain holders of the values the code sets and reads; no sound, particles or physics run (engine not rebuilt).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }

    /// <summary>Playing lasts the clip's length in game time (or until Stop, or forever when looping).</summary>
    public sealed class AudioSource : Behaviour
    {
        [NonSerialized]
        private double _endTime;
        [NonSerialized]
        private bool _playing;
        [NonSerialized]
        private bool _paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;

        public bool isPlaying
        {
            get { return _playing && !_paused && (loop || Time.s_time < _endTime) && enabled; }
        }

        public void Play()
        {
            _playing = true;
            _paused = false;
            _endTime = Time.s_time + (clip != null ? clip.length / Math.Max(0.01f, Math.Abs(pitch)) : 0f);
        }

        /// <summary>
        /// This does nothing in this stub. Unity plays the given clip once on this source and
        /// leaves clip unchanged.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
    }

    public sealed class ParticleSystem : Component
    {
        [NonSerialized]
        private bool _playing;
        [NonSerialized]
        private bool _emitting;
        [NonSerialized]
        private double _endTime;
        private readonly MainModuleData _main = new MainModuleData();
        private readonly EmissionModuleData _emission = new EmissionModuleData();

        internal sealed class MainModuleData
        {
            public float duration = 5f;
            public bool loop = true;
            public MinMaxCurve startLifetime = new MinMaxCurve(5f);
            public MinMaxGradient startColor = new MinMaxGradient(Color.white);
            public float simulationSpeed = 1f;
            public bool prewarm;
        }

        internal sealed class EmissionModuleData
        {
            public bool enabled = true;
            public MinMaxCurve rateOverTime = new MinMaxCurve(10f);
        }

        public struct MainModule
        {
            internal MainModuleData m;

            public bool loop { get { return m.loop; } set { m.loop = value; } }
            public MinMaxCurve startLifetime { get { return m.startLifetime; } set { m.startLifetime = value; } }
            public MinMaxGradient startColor { get { return m.startColor; } set { m.startColor = value; } }
            public float simulationSpeed { get { return m.simulationSpeed; } set { m.simulationSpeed = value; } }
            public bool prewarm { get { return m.prewarm; } set { m.prewarm = value; } }
        }

        public struct EmissionModule
        {
            internal EmissionModuleData m;

            public bool enabled { get { return m.enabled; } set { m.enabled = value; } }
            public MinMaxCurve rateOverTime { get { return m.rateOverTime; } set { m.rateOverTime = value; } }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            private float _constantMax;

            public MinMaxCurve(float constant)
            {
                _constantMax = constant;
            }

            public float constant { get { return _constantMax; } set { _constantMax = value; } }
            public float constantMax { get { return _constantMax; } set { _constantMax = value; } }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            private Color _colorMax;

            public MinMaxGradient(Color color)
            {
                _colorMax = color;
            }

            public Color color { get { return _colorMax; } set { _colorMax = value; } }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        public MainModule main { get { return new MainModule { m = _main }; } }
        public EmissionModule emission { get { return new EmissionModule { m = _emission }; } }
        public bool isPaused { get; private set; }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            _playing = true;
            _emitting = true;
            isPaused = false;
            // simulationSpeed is stored but ignored in this stub, so the end time counts plain
            // game time. In Unity it scales how fast the system plays out.
            _endTime = Time.s_time + _main.duration + _main.startLifetime.constantMax;
            if (withChildren)
            {
                foreach (var p in Children())
                    p.Play(false);
            }
        }

        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            _emitting = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                _playing = false;
            else
                _endTime = Math.Min(_endTime, Time.s_time + _main.startLifetime.constantMax);
            if (withChildren)
            {
                foreach (var p in Children())
                    p.Stop(false, stopBehavior);
            }
        }

        public bool IsAlive() { return IsAlive(true); }

        public bool IsAlive(bool withChildren)
        {
            if (_playing && (_main.loop ? _emitting || Time.s_time < _endTime : Time.s_time < _endTime))
                return true;
            if (withChildren)
            {
                foreach (var p in Children())
                {
                    if (p.IsAlive(false))
                        return true;
                }
            }
            return false;
        }

        private IEnumerable<ParticleSystem> Children()
        {
            foreach (var p in gameObject.GetComponentsInChildren<ParticleSystem>(true))
            {
                if (p != this)
                    yield return p;
            }
        }
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    // ---- physics holders ----

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class BoxCollider : Collider
    {
    }

    public class Collider2D : Behaviour
    {
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }

    public struct LayerMask
    {
        private int _mask;

        public static implicit operator int(LayerMask mask) { return mask._mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { _mask = intVal }; }
    }

    /// <summary>No physics scene: rays hit nothing.</summary>
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            return false;
        }
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent(string.Empty);

        public GUIContent()
        {
            text = string.Empty;
        }

        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; }
        public Texture image { get; set; }
    }
}
