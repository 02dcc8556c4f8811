// Stand-in for UnityEngine.Quaternion: rotations, with Unity's Euler order (Z, then X, then Y) and the
// algorithms of its native code (LookRotation, FromToRotation, Slerp, eulerAngles).
namespace UnityEngine
{
	public struct Quaternion
	{
		public const float kEpsilon = 1E-06f;

		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		// Each angle in [0, 360).
		public Vector3 eulerAngles { get { return ToEulerRad(this) * Mathf.Rad2Deg; } }

		// Rotates about z, then x, then y (degrees).
		public static Quaternion Euler(Vector3 euler)
		{
			Vector3 e = euler * Mathf.Deg2Rad * 0.5f;
			Quaternion qX = new Quaternion(Mathf.Sin(e.x), 0f, 0f, Mathf.Cos(e.x));
			Quaternion qY = new Quaternion(0f, Mathf.Sin(e.y), 0f, Mathf.Cos(e.y));
			Quaternion qZ = new Quaternion(0f, 0f, Mathf.Sin(e.z), Mathf.Cos(e.z));
			return qY * qX * qZ;
		}

		// angle in degrees; the axis need not be normalized; identity for a zero axis.
		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			float mag = axis.magnitude;
			if (mag <= 1E-06f)
				return identity;
			float half = angle * Mathf.Deg2Rad * 0.5f;
			float s = Mathf.Sin(half) / mag;
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, Mathf.Cos(half));
		}

		// angle in degrees, 0 to 360; the axis is (1, 0, 0) for no rotation.
		public void ToAngleAxis(out float angle, out Vector3 axis)
		{
			float mag = Mathf.Sqrt(Dot(this, this));
			Quaternion q = mag < Vector3.kEpsilon ? identity : new Quaternion(x / mag, y / mag, z / mag, w / mag);
			float rad = 2f * Mathf.Acos(Mathf.Clamp(q.w, -1f, 1f));
			angle = rad * Mathf.Rad2Deg;
			if (Mathf.Abs(rad) <= 1E-06f)
			{
				axis = Vector3.right;
				return;
			}
			float div = 1f / Mathf.Sqrt(1f - q.w * q.w);
			axis = new Vector3(q.x * div, q.y * div, q.z * div);
		}

		public static Quaternion LookRotation(Vector3 forward) { return LookRotation(forward, Vector3.up); }

		// Identity for a zero forward; when upwards is parallel to forward, the shortest turn from +Z to forward.
		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			float mag = forward.magnitude;
			if (mag < Vector3.kEpsilon)
				return identity;
			Vector3 z = forward / mag;
			Vector3 x = Vector3.Cross(upwards, z);
			float xMag = x.magnitude;
			if (xMag >= Vector3.kEpsilon)
			{
				x /= xMag;
				Vector3 y = Vector3.Cross(z, x);
				if (Mathf.Abs(y.sqrMagnitude - 1f) <= 1E-06f)
					return FromMatrix(new float[,] { { x.x, y.x, z.x }, { x.y, y.y, z.y }, { x.z, y.z, z.z } });
			}
			return FromToRotation(Vector3.forward, z);
		}

		// Identity when either vector is zero.
		public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
		{
			float fromMag = fromDirection.magnitude;
			float toMag = toDirection.magnitude;
			if (fromMag < Vector3.kEpsilon || toMag < Vector3.kEpsilon)
				return identity;
			Vector3 f = fromDirection / fromMag;
			Vector3 t = toDirection / toMag;
			Vector3 v = Vector3.Cross(f, t);
			float e = Vector3.Dot(f, t);
			if (e > 1f - 1E-06f)
				return identity;
			if (e < -1f + 1E-06f)
			{
				// Half a turn about an axis perpendicular to f: (f, up, left) goes to (-f, up, -left).
				Vector3 left = new Vector3(0f, f.z, -f.y);
				if (Vector3.Dot(left, left) < 1E-06f)
					left = new Vector3(-f.z, 0f, f.x);
				left /= Mathf.Sqrt(Vector3.Dot(left, left));
				Vector3 up = Vector3.Cross(left, f);
				float[,] n = new float[3, 3];
				for (int i = 0; i < 3; i++)
					for (int j = 0; j < 3; j++)
						n[i, j] = -f[i] * f[j] + up[i] * up[j] - left[i] * left[j];
				return FromMatrix(n);
			}
			float h = (1f - e) / Vector3.Dot(v, v);
			float hvx = h * v.x, hvz = h * v.z, hvxy = hvx * v.y, hvxz = hvx * v.z, hvyz = hvz * v.y;
			return FromMatrix(new float[,]
			{
				{ e + hvx * v.x, hvxy - v.z, hvxz + v.y },
				{ hvxy + v.z, e + h * v.y * v.y, hvyz - v.x },
				{ hvxz - v.y, hvyz + v.x, e + hvz * v.z },
			});
		}

		// The conjugate: the inverse of a unit quaternion.
		public static Quaternion Inverse(Quaternion rotation) { return new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w); }

		public static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

		// t is clamped to [0, 1]; takes the short way round and falls back to Lerp for close rotations.
		public static Quaternion Slerp(Quaternion from, Quaternion to, float t)
		{
			t = Mathf.Clamp01(t);
			float dot = Dot(from, to);
			if (dot < 0f)
			{
				dot = -dot;
				to = new Quaternion(-to.x, -to.y, -to.z, -to.w);
			}
			if (dot >= 0.95f)
				return Lerp(from, to, t);
			float angle = Mathf.Acos(dot);
			float sinadiv = 1f / Mathf.Sin(angle);
			float sinat = Mathf.Sin(angle * t);
			float sinaomt = Mathf.Sin(angle * (1f - t));
			return new Quaternion((from.x * sinaomt + to.x * sinat) * sinadiv, (from.y * sinaomt + to.y * sinat) * sinadiv,
				(from.z * sinaomt + to.z * sinat) * sinadiv, (from.w * sinaomt + to.w * sinat) * sinadiv);
		}

		// Normalized linear interpolation the short way round; t is clamped to [0, 1].
		public static Quaternion Lerp(Quaternion from, Quaternion to, float t)
		{
			t = Mathf.Clamp01(t);
			if (Dot(from, to) < 0f)
				to = new Quaternion(-to.x, -to.y, -to.z, -to.w);
			return Normalize(new Quaternion(from.x + t * (to.x - from.x), from.y + t * (to.y - from.y), from.z + t * (to.z - from.z), from.w + t * (to.w - from.w)));
		}

		static Quaternion Normalize(Quaternion q)
		{
			float mag = Mathf.Sqrt(Dot(q, q));
			return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
		}

		// Inverse of Euler through the rotation matrix, each angle then put in [0, 2 pi).
		static Vector3 ToEulerRad(Quaternion q)
		{
			float x2 = q.x * 2f, y2 = q.y * 2f, z2 = q.z * 2f;
			float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2;
			float xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
			float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
			float m00 = 1f - (yy + zz), m01 = xy - wz, m02 = xz + wy;
			float m10 = xy + wz, m11 = 1f - (xx + zz), m12 = yz - wx;
			float m22 = 1f - (xx + yy);
			Vector3 v;
			if (m12 >= 0.999f)
				v = new Vector3(-Mathf.PI * 0.5f, Mathf.Atan2(-m01, m00), 0f);
			else if (m12 <= -0.999f)
				v = new Vector3(Mathf.PI * 0.5f, Mathf.Atan2(m01, m00), 0f);
			else
				v = new Vector3(Mathf.Asin(-m12), Mathf.Atan2(m02, m22), Mathf.Atan2(m10, m11));
			return new Vector3(MakePositive(v.x), MakePositive(v.y), MakePositive(v.z));
		}

		static float MakePositive(float a)
		{
			if (a < -0.0001f)
				return a + Mathf.PI * 2f;
			if (a > Mathf.PI * 2f - 0.0001f)
				return a - Mathf.PI * 2f;
			return a;
		}

		// The rotation of a 3x3 rotation matrix m[row, column] (Shoemake's method).
		static Quaternion FromMatrix(float[,] m)
		{
			float trace = m[0, 0] + m[1, 1] + m[2, 2];
			Quaternion q;
			if (trace > 0f)
			{
				float root = Mathf.Sqrt(trace + 1f);
				q.w = 0.5f * root;
				root = 0.5f / root;
				q.x = (m[2, 1] - m[1, 2]) * root;
				q.y = (m[0, 2] - m[2, 0]) * root;
				q.z = (m[1, 0] - m[0, 1]) * root;
			}
			else
			{
				int i = 0;
				if (m[1, 1] > m[0, 0])
					i = 1;
				if (m[2, 2] > m[i, i])
					i = 2;
				int j = (i + 1) % 3;
				int k = (j + 1) % 3;
				float root = Mathf.Sqrt(m[i, i] - m[j, j] - m[k, k] + 1f);
				float[] v = new float[3];
				v[i] = 0.5f * root;
				root = 0.5f / root;
				q.w = (m[k, j] - m[j, k]) * root;
				v[j] = (m[j, i] + m[i, j]) * root;
				v[k] = (m[k, i] + m[i, k]) * root;
				q.x = v[0];
				q.y = v[1];
				q.z = v[2];
			}
			return Normalize(q);
		}

		public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
		{
			return new Quaternion(lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
				lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
				lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
				lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
		}

		public static Vector3 operator *(Quaternion rotation, Vector3 point)
		{
			float x2 = rotation.x * 2f, y2 = rotation.y * 2f, z2 = rotation.z * 2f;
			float xx = rotation.x * x2, yy = rotation.y * y2, zz = rotation.z * z2;
			float xy = rotation.x * y2, xz = rotation.x * z2, yz = rotation.y * z2;
			float wx = rotation.w * x2, wy = rotation.w * y2, wz = rotation.w * z2;
			return new Vector3((1f - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z,
				(xy + wz) * point.x + (1f - (xx + zz)) * point.y + (yz - wx) * point.z,
				(xz - wy) * point.x + (yz + wx) * point.y + (1f - (xx + yy)) * point.z);
		}

		// Equal when they rotate (nearly) the same way: Dot above 1 - kEpsilon.
		public static bool operator ==(Quaternion lhs, Quaternion rhs) { return Dot(lhs, rhs) > 1f - kEpsilon; }
		public static bool operator !=(Quaternion lhs, Quaternion rhs) { return !(lhs == rhs); }
	}
}
