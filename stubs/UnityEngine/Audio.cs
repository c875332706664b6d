// Stand-ins for Unity's audio: a source plays its clip for the clip's length (or loops) and is heard by nobody.
namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioClip : Object
    {
        public float length = 1f;
    }

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool playOnAwake = true;
        public bool loop;
        public float volume = 1f, pitch = 1f, minDistance = 1f, maxDistance = 500f;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
        float startedAt = -1f;

        public bool isPlaying
        {
            get
            {
                if (startedAt < 0 || clip == null || !gameObject.activeInHierarchy) return false;
                return loop || Time.realtimeSinceStartup < startedAt + clip.length / Mathf.Max(Mathf.Abs(pitch), 0.01f);
            }
        }

        internal override void OnEnabled() { if (playOnAwake && clip != null) Play(); }

        public void Play() { Play(0); }
        /// <summary>Plays after <paramref name="delay"/> samples at 44.1 kHz.</summary>
        public void Play(ulong delay) { startedAt = Time.realtimeSinceStartup + delay / 44100f; }
        public void Stop() { startedAt = -1f; }
        public void Pause() { startedAt = -1f; }
    }

    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class AnimationState
    {
        public string name;
        public float length = 1f;
        public float speed = 1f;
        public float time;
        public WrapMode wrapMode;
        internal float startedAt = -1f;
    }

    /// <summary>Keeps its states and which one plays; moves nothing.</summary>
    public class Animation : Behaviour
    {
        readonly System.Collections.Generic.Dictionary<string, AnimationState> states = new System.Collections.Generic.Dictionary<string, AnimationState>();
        public WrapMode wrapMode;

        public AnimationState this[string name] { get { return states.TryGetValue(name, out AnimationState s) ? s : null; } }

        /// <summary>Adds a state of the given length (what an imported clip would bring).</summary>
        public void AddClip(string name, float length) { states[name] = new AnimationState { name = name, length = length }; }

        /// <summary>A copy (for Instantiate) has the same clips, none of them playing.</summary>
        internal override Component CopyComponent()
        {
            var copy = (Animation)base.CopyComponent();
            foreach (AnimationState s in states.Values) copy.AddClip(s.name, s.length);
            return copy;
        }

        public bool Play(string name)
        {
            AnimationState s = this[name];
            if (s == null) return false;
            foreach (AnimationState other in states.Values) other.startedAt = -1f;
            s.startedAt = Time.time;
            return true;
        }
        /// <summary>
        /// Switches at once here; Unity fades in over 0.3 seconds by default while the others fade
        /// out.
        /// </summary>
        public void CrossFade(string name) { Play(name); }
        public void Blend(string name) { AnimationState s = this[name]; if (s != null) s.startedAt = Time.time; }

        public bool IsPlaying(string name)
        {
            AnimationState s = this[name];
            if (s == null || s.startedAt < 0) return false;
            WrapMode mode = s.wrapMode == WrapMode.Default ? wrapMode : s.wrapMode;
            return mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever
                || Time.time < s.startedAt + s.length / Mathf.Max(Mathf.Abs(s.speed), 0.01f);
        }
    }
}
