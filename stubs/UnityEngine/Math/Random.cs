// Stand-in for UnityEngine.Random: Unity's xorshift128 generator, seeded from the clock at start-up.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static uint s_X, s_Y, s_Z, s_W;

		static Random()
		{
			SetSeed((uint)Environment.TickCount);
		}

		static void SetSeed(uint seed)
		{
			s_X = seed;
			s_Y = s_X * 1812433253u + 1u;
			s_Z = s_Y * 1812433253u + 1u;
			s_W = s_Z * 1812433253u + 1u;
		}

		static uint Next()
		{
			uint t = s_X ^ (s_X << 11);
			s_X = s_Y;
			s_Y = s_Z;
			s_Z = s_W;
			s_W = (s_W ^ (s_W >> 19)) ^ (t ^ (t >> 8));
			return s_W;
		}

		// Uniform in [0, 1], both ends included.
		public static float value { get { return (Next() & 0x007FFFFF) * (1f / 8388607f); } }

		// Both ends included.
		public static float Range(float min, float max)
		{
			float t = value;
			return min * t + (1f - t) * max;
		}

		// max excluded; Range(n, n) returns n, and with min > max the result lies in (max, min].
		public static int Range(int min, int max)
		{
			if (min < max)
				return (int)(min + Next() % (uint)(max - min));
			if (min > max)
				return (int)(min - Next() % (uint)(min - max));
			return min;
		}
	}
}
