// Stand-in of the Unity engine for this build (not Unity's code): curves, gradients, Animation/Animator clocks and constraints.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
        public float time { get; set; }
        public float value { get; set; }
    }

    // Evaluate interpolates linearly between keys and holds the end values outside them.
    [Serializable]
    public class AnimationCurve
    {
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public Keyframe[] keys { get; set; }
        public int length => keys.Length;
        /// <summary>
        /// Unity interpolates by a cubic through the keys' tangents, which Keyframe(time, value)
        /// sets to zero, so keys (0, 0) and (1, 1) give 0.25 at time 0.25 here but an eased value
        /// in Unity.
        /// </summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time > keys[i].time) continue;
                var a = keys[i - 1]; var b = keys[i];
                return b.time > a.time ? a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time) : b.value;
            }
            return keys[keys.Length - 1].value;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
        public Color color; public float time;
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
        public float alpha; public float time;
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        public Color Evaluate(float time)
        {
            var k = colorKeys;
            var c = k.Length == 0 ? Color.white : k[k.Length - 1].color;
            for (int i = 0; i < k.Length; i++)
            {
                if (time > k[i].time) continue;
                c = i == 0 ? k[0].color : Color.Lerp(k[i - 1].color, k[i].color, (time - k[i - 1].time) / (k[i].time - k[i - 1].time));
                break;
            }
            c.a = alphaKeys.Length == 0 ? 1 : new AnimationCurve(Array.ConvertAll(alphaKeys, a => new Keyframe(a.time, a.alpha))).Evaluate(time);
            return c;
        }
    }

    public class AnimationClip : Object
    {
        /// <summary>
        /// length is settable here; Unity's AnimationClip.length is read-only.
        /// </summary>
        public float length { get; set; }
    }

    // Time runs on Time.time from the last Play at the state's speed.
    public class AnimationState
    {
        float baseTime, stamp;
        float rate = 1f;
        public AnimationClip clip { get; internal set; }
        public string name { get; internal set; }
        public bool enabled { get; set; }
        public float length => clip != null ? clip.length : 0;
        public float speed { get => rate; set { baseTime = time; stamp = Time.time; rate = value; } }
        public float time
        {
            get => enabled ? baseTime + (Time.time - stamp) * rate : baseTime;
            set { baseTime = value; stamp = Time.time; }
        }
        public float normalizedTime { get => length > 0 ? time / length : 1; set => time = value * length; }
    }

    public class Animation : Behaviour, IEnumerable
    {
        [SerializeField] AnimationClip m_Clip;
        [NonSerialized] Dictionary<string, AnimationState> states;
        public AnimationClip clip { get => m_Clip; set => m_Clip = value; }

        Dictionary<string, AnimationState> States
        {
            get
            {
                states ??= new Dictionary<string, AnimationState>();
                if (m_Clip != null && !states.ContainsKey(m_Clip.name)) states[m_Clip.name] = new AnimationState { clip = m_Clip, name = m_Clip.name };
                return states;
            }
        }

        public AnimationState this[string name] => States.TryGetValue(name, out var s) ? s : null;
        public IEnumerator GetEnumerator() => States.Values.GetEnumerator();

        // Plays while a state is enabled and its time is within the clip's length.
        public bool isPlaying
        {
            get
            {
                foreach (var s in States.Values) if (s.enabled && s.time < s.length) return true;
                return false;
            }
        }

        public bool Play()
        {
            if (m_Clip == null) return false;
            var s = States[m_Clip.name];
            s.enabled = true;
            s.time = 0;
            return true;
        }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
    }

    // The controller's states are engine assets; the current state is taken as one second long from enabling.
    public class Animator : Behaviour
    {
        [NonSerialized] float startTime;
        public float speed { get; set; } = 1f;
        void OnEnable() => startTime = Time.time;
        /// <summary>
        /// layerIndex is ignored, and speed scales all the time since enabling, so going from speed
        /// 1 to 2 after 0.5 s jumps normalizedTime from 0.5 to 1, where Unity's Animator would only
        /// run faster from then on.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { normalizedTime = (Time.time - startTime) * speed };
    }
}

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }

    public class PositionConstraint : Behaviour
    {
        readonly List<ConstraintSource> sources = new List<ConstraintSource>();
        /// <summary>
        /// Sources are only stored; nothing here moves the object as Unity's active
        /// PositionConstraint does.
        /// </summary>
        public int AddSource(ConstraintSource source) { sources.Add(source); return sources.Count - 1; }
    }
}

namespace UnityEngine.Rendering
{
    public class SortingGroup : Behaviour
    {
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
    }
}
