// Stand-in for UnityEngine.AnimationCurve: keys sorted by time, evaluated by cubic Hermite interpolation
// between neighbouring keys and clamped to the first and last key outside them.
using System;

namespace UnityEngine
{
	// Serializable, as Unity's: a script's unset curve field is a curve with no keys, and a copy
	// made by Instantiate has its own keys.
	[Serializable]
	public class AnimationCurve
	{
		[SerializeField]
		Keyframe[] m_Keys;

		// Parameterless, as Unity's, so that a reflection-based loader can make one and fill m_Keys.
		public AnimationCurve()
		{
			m_Keys = new Keyframe[0];
		}

		public AnimationCurve(params Keyframe[] keys)
		{
			m_Keys = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
			Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
		}

		public int length { get { return m_Keys.Length; } }

		// 0 with no keys. A key with an infinite tangent on either side of the span makes a step (holds the left value).
		public float Evaluate(float time)
		{
			int n = m_Keys.Length;
			if (n == 0)
				return 0f;
			if (time <= m_Keys[0].time)
				return m_Keys[0].value;
			if (time >= m_Keys[n - 1].time)
				return m_Keys[n - 1].value;
			int i = 1;
			while (m_Keys[i].time < time)
				i++;
			Keyframe lhs = m_Keys[i - 1];
			Keyframe rhs = m_Keys[i];
			float dx = rhs.time - lhs.time;
			float t = 0f, m0 = 0f, m1 = 0f;
			if (dx != 0f)
			{
				t = (time - lhs.time) / dx;
				m0 = lhs.outTangent * dx;
				m1 = rhs.inTangent * dx;
			}
			if (float.IsInfinity(m0) || float.IsInfinity(m1))
				return lhs.value;
			float t2 = t * t;
			float t3 = t2 * t;
			float a = 2f * t3 - 3f * t2 + 1f;
			float b = t3 - 2f * t2 + t;
			float c = t3 - t2;
			float d = -2f * t3 + 3f * t2;
			return a * lhs.value + b * m0 + c * m1 + d * rhs.value;
		}
	}
}
