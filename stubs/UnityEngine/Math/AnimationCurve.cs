// Stand-in for the Unity engine: AnimationCurve, Keyframe and WrapMode.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Clamp = 1 }

    public struct Keyframe
    {
        public float value { get; set; }
        internal float time { get; set; }
        internal float inTangent { get; set; }
        internal float outTangent { get; set; }

        internal Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        internal Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        readonly List<Keyframe> m_keys = new List<Keyframe>();

        public AnimationCurve() { }
        internal AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => m_keys.ToArray();
            set
            {
                m_keys.Clear();
                m_keys.AddRange(value);
                m_keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        // Outside the keys the curve holds its end values (the only wrap mode that the game sets).
        public WrapMode postWrapMode { get; set; }

        // Adds a key with smooth tangents; -1 when a key already stands at that time.
        public int AddKey(float time, float value)
        {
            var i = 0;
            while (i < m_keys.Count && m_keys[i].time < time) i++;
            if (i < m_keys.Count && m_keys[i].time == time) return -1;
            m_keys.Insert(i, new Keyframe(time, value));
            var tangent = 0f;
            if (i > 0 && i < m_keys.Count - 1)
            {
                Keyframe prev = m_keys[i - 1], next = m_keys[i + 1];
                // Flat at a peak or a trough, so the curve does not overshoot.
                if ((value - prev.value) * (next.value - value) > 0f)
                    tangent = (next.value - prev.value) / (next.time - prev.time);
            }
            m_keys[i] = new Keyframe(time, value, tangent, tangent);
            return i;
        }

        // Cubic Hermite between the two keys around time, using their tangents.
        public float Evaluate(float time)
        {
            if (m_keys.Count == 0) return 0f;
            if (float.IsNaN(time)) return float.NaN;
            if (time <= m_keys[0].time) return m_keys[0].value;
            var last = m_keys[m_keys.Count - 1];
            if (time >= last.time) return last.value;
            var i = 1;
            while (m_keys[i].time < time) i++;
            Keyframe k0 = m_keys[i - 1], k1 = m_keys[i];
            var dt = k1.time - k0.time;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            var s = (time - k0.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * k0.outTangent * dt
                   + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * k1.inTangent * dt;
        }
    }
}
