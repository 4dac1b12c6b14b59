// Stand-in for UnityEngine.AnimationCurve and Keyframe (Unity engine): keys with tangents, evaluated as Unity does (cubic Hermite between keys, clamped outside).
using System.Linq;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    public class AnimationCurve
    {
        private Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys) { m_Keys = (keys ?? new Keyframe[0]).OrderBy(k => k.time).ToArray(); }

        public Keyframe[] keys { get { return (Keyframe[])m_Keys.Clone(); } set { m_Keys = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToArray(); } }
        public int length { get { return m_Keys.Length; } }
        public Keyframe this[int index] { get { return m_Keys[index]; } }

        public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
        public int AddKey(Keyframe key)
        {
            // A key whose time is already taken is added beside the existing key here, and its
            // index is returned; Unity refuses such a key and returns -1.
            m_Keys = m_Keys.Concat(new[] { key }).OrderBy(k => k.time).ToArray();
            return System.Array.IndexOf(m_Keys, key);
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float tangent = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
        {
            return new AnimationCurve(new Keyframe(timeStart, value, 0f, 0f), new Keyframe(timeEnd, value, 0f, 0f));
        }

        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            Keyframe last = m_Keys[m_Keys.Length - 1];
            if (time >= last.time) return last.value;
            for (int i = 1; i < m_Keys.Length; i++)
            {
                Keyframe a = m_Keys[i - 1], b = m_Keys[i];
                if (time > b.time) continue;
                float dt = b.time - a.time;
                if (dt <= 0f) return b.value;
                float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
                return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
                     + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
            }
            return last.value;
        }
    }
}
