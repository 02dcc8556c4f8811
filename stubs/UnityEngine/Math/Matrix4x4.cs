// Stand-in for UnityEngine.Matrix4x4: 4x4 float matrix (mRC is row R, column C), as Transform's
// local-to-world matrix.
namespace UnityEngine
{
	public struct Matrix4x4
	{
		public float m00, m01, m02, m03;
		public float m10, m11, m12, m13;
		public float m20, m21, m22, m23;
		public float m30, m31, m32, m33;

		// Scales, then rotates, then translates.
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			Vector3 ax = q * new Vector3(s.x, 0f, 0f);
			Vector3 ay = q * new Vector3(0f, s.y, 0f);
			Vector3 az = q * new Vector3(0f, 0f, s.z);
			Matrix4x4 m;
			m.m00 = ax.x; m.m01 = ay.x; m.m02 = az.x; m.m03 = pos.x;
			m.m10 = ax.y; m.m11 = ay.y; m.m12 = az.y; m.m13 = pos.y;
			m.m20 = ax.z; m.m21 = ay.z; m.m22 = az.z; m.m23 = pos.z;
			m.m30 = 0f; m.m31 = 0f; m.m32 = 0f; m.m33 = 1f;
			return m;
		}

		// All zeros when the matrix has no inverse.
		public Matrix4x4 inverse
		{
			get
			{
				float[] a = { m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33 };
				float[] c = new float[16];
				for (int i = 0; i < 4; i++)
					for (int j = 0; j < 4; j++)
					{
						// Cofactor of a[i, j], stored transposed (the adjugate).
						float[] minor = new float[9];
						int n = 0;
						for (int r = 0; r < 4; r++)
							for (int k = 0; k < 4; k++)
								if (r != i && k != j)
									minor[n++] = a[r * 4 + k];
						float det3 = minor[0] * (minor[4] * minor[8] - minor[5] * minor[7])
							- minor[1] * (minor[3] * minor[8] - minor[5] * minor[6])
							+ minor[2] * (minor[3] * minor[7] - minor[4] * minor[6]);
						c[j * 4 + i] = ((i + j) % 2 == 0 ? 1f : -1f) * det3;
					}
				float det = a[0] * c[0] + a[1] * c[4] + a[2] * c[8] + a[3] * c[12];
				float inv = det == 0f ? 0f : 1f / det;
				Matrix4x4 m;
				m.m00 = c[0] * inv; m.m01 = c[1] * inv; m.m02 = c[2] * inv; m.m03 = c[3] * inv;
				m.m10 = c[4] * inv; m.m11 = c[5] * inv; m.m12 = c[6] * inv; m.m13 = c[7] * inv;
				m.m20 = c[8] * inv; m.m21 = c[9] * inv; m.m22 = c[10] * inv; m.m23 = c[11] * inv;
				m.m30 = c[12] * inv; m.m31 = c[13] * inv; m.m32 = c[14] * inv; m.m33 = c[15] * inv;
				return m;
			}
		}

		// Full projective transform: divides by the resulting w.
		public Vector3 MultiplyPoint(Vector3 v)
		{
			float x = m00 * v.x + m01 * v.y + m02 * v.z + m03;
			float y = m10 * v.x + m11 * v.y + m12 * v.z + m13;
			float z = m20 * v.x + m21 * v.y + m22 * v.z + m23;
			float w = 1f / (m30 * v.x + m31 * v.y + m32 * v.z + m33);
			return new Vector3(x * w, y * w, z * w);
		}
	}
}
