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
        public bool loadInBackground { get { return false; } }
        public AudioDataLoadState loadState { get { return AudioDataLoadState.Loaded; } }
        public bool LoadAudioData() { return true; }
        public bool UnloadAudioData() { return true; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            var c = new AudioClip { samples = lengthSamples, channels = channels, frequency = frequency, length = frequency == 0 ? 0f : (float)lengthSamples / frequency };
            c.name = name;
            return c;
        }
    }

    public enum AudioDataLoadState
    {
        Unloaded,
        Loading,
        Loaded,
        Failed
    }

    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear,
        Custom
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
        public float spatialBlend { get; set; }
        public float panStereo { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool bypassEffects { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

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
        public void PlayDelayed(float delay) { Play(); _endTime += delay; }
        public void PlayScheduled(double time) { Play(); }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { _playing = false; _paused = false; }
        public void Pause() { _paused = true; }
        public void UnPause() { _paused = false; }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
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
            public List<Burst> bursts = new List<Burst>();
        }

        public struct MainModule
        {
            internal MainModuleData m;

            public float duration { get { return m.duration; } set { m.duration = value; } }
            public bool loop { get { return m.loop; } set { m.loop = value; } }
            public bool playOnAwake { get { return m.playOnAwake; } set { m.playOnAwake = value; } }
            public MinMaxCurve startLifetime { get { return m.startLifetime; } set { m.startLifetime = value; } }
            public float startLifetimeMultiplier { get { return m.startLifetime.constant; } set { m.startLifetime = new MinMaxCurve(value); } }
            public MinMaxCurve startSpeed { get { return m.startSpeed; } set { m.startSpeed = value; } }
            public float startSpeedMultiplier { get { return m.startSpeed.constant; } set { m.startSpeed = new MinMaxCurve(value); } }
            public MinMaxCurve startSize { get { return m.startSize; } set { m.startSize = value; } }
            public float startSizeMultiplier { get { return m.startSize.constant; } set { m.startSize = new MinMaxCurve(value); } }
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
            public float rateOverTimeMultiplier { get { return m.rateOverTime.constant; } set { m.rateOverTime = new MinMaxCurve(value); } }
            public MinMaxCurve rateOverDistance { get { return m.rateOverDistance; } set { m.rateOverDistance = value; } }
            public int burstCount { get { return m.bursts.Count; } set { } }
            public void SetBursts(Burst[] bursts) { m.bursts = new List<Burst>(bursts); }
            public void SetBurst(int index, Burst burst) { m.bursts[index] = burst; }
            public Burst GetBurst(int index) { return m.bursts[index]; }
        }

        public struct Burst
        {
            public Burst(float time, short count)
            {
                this.time = time;
                this.count = new MinMaxCurve(count);
            }

            public float time { get; set; }
            public MinMaxCurve count { get; set; }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            private ParticleSystemCurveMode _mode;
            private float _constantMin;
            private float _constantMax;
            private float _multiplier;
            private AnimationCurve _curveMin;
            private AnimationCurve _curveMax;

            public MinMaxCurve(float constant)
            {
                _mode = ParticleSystemCurveMode.Constant;
                _constantMin = constant;
                _constantMax = constant;
                _multiplier = 1f;
                _curveMin = null;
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
            public float constantMin { get { return _constantMin; } set { _constantMin = value; } }
            public float constantMax { get { return _constantMax; } set { _constantMax = value; } }
            public float curveMultiplier { get { return _multiplier; } set { _multiplier = value; } }
            public AnimationCurve curve { get { return _curveMax; } set { _curveMax = value; } }
            public AnimationCurve curveMin { get { return _curveMin; } set { _curveMin = value; } }
            public AnimationCurve curveMax { get { return _curveMax; } set { _curveMax = value; } }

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
            private Color _colorMin;
            private Color _colorMax;

            public MinMaxGradient(Color color)
            {
                _colorMin = color;
                _colorMax = color;
            }

            public MinMaxGradient(Color min, Color max)
            {
                _colorMin = min;
                _colorMax = max;
            }

            public Color color { get { return _colorMax; } set { _colorMax = value; } }
            public Color colorMin { get { return _colorMin; } set { _colorMin = value; } }
            public Color colorMax { get { return _colorMax; } set { _colorMax = value; } }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        public MainModule main { get { return new MainModule { m = _main }; } }
        public EmissionModule emission { get { return new EmissionModule { m = _emission }; } }
        public bool isPlaying { get { return _playing && !isStopped; } }
        public bool isEmitting { get { return _emitting && isPlaying; } }
        public bool isStopped { get { return !_playing || (!_main.loop && Time.s_time >= _endTime); } }
        public bool isPaused { get; private set; }
        public int particleCount { get { return 0; } }
        public float time { get; set; }
        public float duration { get { return _main.duration; } }
        public bool loop { get { return _main.loop; } set { _main.loop = value; } }
        public float startLifetime { get { return _main.startLifetime.constant; } set { _main.startLifetime = new MinMaxCurve(value); } }
        public float startSpeed { get { return _main.startSpeed.constant; } set { _main.startSpeed = new MinMaxCurve(value); } }
        public float startSize { get { return _main.startSize.constant; } set { _main.startSize = new MinMaxCurve(value); } }
        public Color startColor { get { return _main.startColor.color; } set { _main.startColor = new MinMaxGradient(value); } }
        public float emissionRate { get { return _emission.rateOverTime.constant; } set { _emission.rateOverTime = new MinMaxCurve(value); } }
        public bool enableEmission { get { return _emission.enabled; } set { _emission.enabled = value; } }
        public float playbackSpeed { get { return _main.simulationSpeed; } set { _main.simulationSpeed = value; } }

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
        public void Emit(int count) { }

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
        TwoCurves,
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
        Hierarchy,
        Local,
        Shape
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }

    // ---- physics holders ----

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
    }

    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        public bool OverlapPoint(Vector2 point)
        {
            return false;
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = new Vector2[0];
    }

    public sealed class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        public void AddForce(Vector3 force) { }
        public void MovePosition(Vector3 position) { transform.position = position; }
    }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public bool isKinematic { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float mass { get; set; } = 1f;
        public void AddForce(Vector2 force) { }
        public void MovePosition(Vector2 position) { transform.position = position; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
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

        public static string LayerToName(int layer)
        {
            switch (layer)
            {
                case 0: return "Default";
                case 1: return "TransparentFX";
                case 2: return "Ignore Raycast";
                case 4: return "Water";
                case 5: return "UI";
                default: return string.Empty;
            }
        }
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    /// <summary>No physics scene: rays hit nothing.</summary>
    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;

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

    public static class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return default(RaycastHit2D); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) { return default(RaycastHit2D); }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return new RaycastHit2D[0]; }
        public static Collider2D OverlapPoint(Vector2 point) { return null; }
        public static Collider2D[] OverlapPointAll(Vector2 point) { return new Collider2D[0]; }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        public ContactPoint[] contacts { get { return new ContactPoint[0]; } }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawIcon(Vector3 center, string name) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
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

    public static class Handheld
    {
        public static void Vibrate() { }
        public static void PlayFullScreenMovie(string path) { }
        public static void StartActivityIndicator() { }
        public static void StopActivityIndicator() { }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value) { _values[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return _values.TryGetValue(name, out value); }
        public bool ClearFloat(string name) { return _values.Remove(name); }
        public AudioMixerGroup[] FindMatchingGroups(string subPath) { return new AudioMixerGroup[0]; }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }
}
