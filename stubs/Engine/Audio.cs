// Stand-in for Unity's audio, particle and physics types (AudioSource, AudioClip, ParticleSystem, colliders, Physics):
// plain holders of the values the code sets and reads; no sound, particles or physics run (engine not rebuilt).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; set; } = 1f;
        public int samples { get; set; } = 44100;
        public int channels { get; set; } = 1;
        public int frequency { get; set; } = 44100;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            var c = new AudioClip { samples = lengthSamples, channels = channels, frequency = frequency, length = frequency == 0 ? 0f : (float)lengthSamples / frequency };
            c.name = name;
            return c;
        }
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
        public float time { get; set; }
        public int priority { get; set; } = 128;
        public float maxDistance { get; set; } = 500f;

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

        public void Play(ulong delay) { Play(); }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { _playing = false; _paused = false; }
        public void Pause() { _paused = true; }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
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
            public bool playOnAwake = true;
            public MinMaxCurve startLifetime = new MinMaxCurve(5f);
            public MinMaxCurve startSpeed = new MinMaxCurve(5f);
            public MinMaxCurve startSize = new MinMaxCurve(1f);
            public MinMaxCurve startRotation = new MinMaxCurve(0f);
            public MinMaxCurve startDelay = new MinMaxCurve(0f);
            public MinMaxCurve gravityModifier = new MinMaxCurve(0f);
            public MinMaxGradient startColor = new MinMaxGradient(Color.white);
            public float simulationSpeed = 1f;
            public int maxParticles = 1000;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode;
            public bool prewarm;
        }

        internal sealed class EmissionModuleData
        {
            public bool enabled = true;
            public MinMaxCurve rateOverTime = new MinMaxCurve(10f);
            public MinMaxCurve rateOverDistance = new MinMaxCurve(0f);
        }

        public struct MainModule
        {
            internal MainModuleData m;

            public float duration { get { return m.duration; } set { m.duration = value; } }
            public bool loop { get { return m.loop; } set { m.loop = value; } }
            public bool playOnAwake { get { return m.playOnAwake; } set { m.playOnAwake = value; } }
            public MinMaxCurve startLifetime { get { return m.startLifetime; } set { m.startLifetime = value; } }
            public MinMaxCurve startSpeed { get { return m.startSpeed; } set { m.startSpeed = value; } }
            public MinMaxCurve startSize { get { return m.startSize; } set { m.startSize = value; } }
            public MinMaxCurve startRotation { get { return m.startRotation; } set { m.startRotation = value; } }
            public MinMaxCurve startDelay { get { return m.startDelay; } set { m.startDelay = value; } }
            public MinMaxCurve gravityModifier { get { return m.gravityModifier; } set { m.gravityModifier = value; } }
            public MinMaxGradient startColor { get { return m.startColor; } set { m.startColor = value; } }
            public float simulationSpeed { get { return m.simulationSpeed; } set { m.simulationSpeed = value; } }
            public int maxParticles { get { return m.maxParticles; } set { m.maxParticles = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return m.simulationSpace; } set { m.simulationSpace = value; } }
            public ParticleSystemScalingMode scalingMode { get { return m.scalingMode; } set { m.scalingMode = value; } }
            public bool prewarm { get { return m.prewarm; } set { m.prewarm = value; } }
        }

        public struct EmissionModule
        {
            internal EmissionModuleData m;

            public bool enabled { get { return m.enabled; } set { m.enabled = value; } }
            public MinMaxCurve rateOverTime { get { return m.rateOverTime; } set { m.rateOverTime = value; } }
            public MinMaxCurve rateOverDistance { get { return m.rateOverDistance; } set { m.rateOverDistance = value; } }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            private ParticleSystemCurveMode _mode;
            private float _constantMin;
            private float _constantMax;
            private float _multiplier;
            private AnimationCurve _curveMax;

            public MinMaxCurve(float constant)
            {
                _mode = ParticleSystemCurveMode.Constant;
                _constantMin = constant;
                _constantMax = constant;
                _multiplier = 1f;
                _curveMax = null;
            }

            public MinMaxCurve(float min, float max) : this(max)
            {
                _mode = ParticleSystemCurveMode.TwoConstants;
                _constantMin = min;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve) : this(multiplier)
            {
                _mode = ParticleSystemCurveMode.Curve;
                _curveMax = curve;
            }

            public ParticleSystemCurveMode mode { get { return _mode; } set { _mode = value; } }
            public float constant { get { return _constantMax; } set { _constantMax = value; } }
            public float constantMax { get { return _constantMax; } set { _constantMax = value; } }
            public AnimationCurve curve { get { return _curveMax; } set { _curveMax = value; } }

            public float Evaluate(float time)
            {
                return Evaluate(time, 1f);
            }

            public float Evaluate(float time, float lerpFactor)
            {
                switch (_mode)
                {
                    case ParticleSystemCurveMode.TwoConstants:
                        return Mathf.Lerp(_constantMin, _constantMax, lerpFactor);
                    case ParticleSystemCurveMode.Curve:
                        return _curveMax == null ? 0f : _curveMax.Evaluate(time) * _multiplier;
                    default:
                        return _constantMax;
                }
            }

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

            public MinMaxGradient(Color min, Color max)
            {
                _colorMax = max;
            }

            public Color color { get { return _colorMax; } set { _colorMax = value; } }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        public MainModule main { get { return new MainModule { m = _main }; } }
        public EmissionModule emission { get { return new EmissionModule { m = _emission }; } }
        public bool isPlaying { get { return _playing && !isStopped; } }
        public bool isStopped { get { return !_playing || (!_main.loop && Time.s_time >= _endTime); } }
        public bool isPaused { get; private set; }
        public float time { get; set; }
        public float duration { get { return _main.duration; } }
        public bool loop { get { return _main.loop; } set { _main.loop = value; } }
        public float startLifetime { get { return _main.startLifetime.constant; } set { _main.startLifetime = new MinMaxCurve(value); } }
        public float startSpeed { get { return _main.startSpeed.constant; } set { _main.startSpeed = new MinMaxCurve(value); } }
        public float startSize { get { return _main.startSize.constant; } set { _main.startSize = new MinMaxCurve(value); } }
        public Color startColor { get { return _main.startColor.color; } set { _main.startColor = new MinMaxGradient(value); } }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            _playing = true;
            _emitting = true;
            isPaused = false;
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

        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { isPaused = true; }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { }
        public void Simulate(float t) { }
        public void Simulate(float t, bool withChildren) { }
        public void Simulate(float t, bool withChildren, bool restart) { }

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

    public enum ParticleSystemCurveMode
    {
        Constant,
        Curve,
        TwoConstants
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    public enum ParticleSystemSimulationSpace
    {
        Local,
        World,
        Custom
    }

    public enum ParticleSystemScalingMode
    {
        Local
    }

    // ---- physics holders ----

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }

    public struct LayerMask
    {
        private int _mask;

        public int value { get { return _mask; } set { _mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask._mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { _mask = intVal }; }

        public static int GetMask(params string[] layerNames)
        {
            var m = 0;
            foreach (var n in layerNames)
            {
                var l = NameToLayer(n);
                if (l >= 0)
                    m |= 1 << l;
            }
            return m;
        }

        public static int NameToLayer(string layerName)
        {
            switch (layerName)
            {
                case "Default": return 0;
                case "TransparentFX": return 1;
                case "Ignore Raycast": return 2;
                case "Water": return 4;
                case "UI": return 5;
                default: return -1;
            }
        }
    }

    /// <summary>No physics scene: rays hit nothing.</summary>
    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            return false;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            return false;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction) { return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) { return false; }
        public static bool Raycast(Ray ray) { return false; }
        public static bool Raycast(Ray ray, float maxDistance) { return false; }
        public static RaycastHit[] RaycastAll(Ray ray) { return new RaycastHit[0]; }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return new RaycastHit[0]; }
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

        public GUIContent(string text, string tooltip)
        {
            this.text = text;
            this.tooltip = tooltip;
        }

        public GUIContent(Texture image)
        {
            this.image = image;
        }

        public string text { get; set; }
        public string tooltip { get; set; }
        public Texture image { get; set; }
    }
}
