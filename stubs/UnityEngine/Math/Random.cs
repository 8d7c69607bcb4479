// Stand-in for Unity's Random (UnityEngine.CoreModule): seedable xorshift128 generator; int Range excludes max, float Range includes it.
using System;

namespace UnityEngine {
	public static class Random {
		static uint s0, s1, s2, s3;
		static int lastSeed;

		static Random() {
			InitState(Environment.TickCount);
		}

		public static void InitState(int seed) {
			lastSeed = seed;
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
		}

		public static int seed {
			get { return lastSeed; }
			set { InitState(value); }
		}

		static uint next() {
			uint t = s0 ^ (s0 << 11);
			s0 = s1;
			s1 = s2;
			s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		public static float value {
			get { return (next() & 0x7FFFFF) / 8388607f; }
		}

		public static float Range(float min, float max) {
			return min + (max - min) * value;
		}

		public static int Range(int min, int max) {
			if (min == max) return min;
			if (min < max) return (int)(min + (long)(next() % (uint)((long)max - min)));
			return (int)(min - (long)(next() % (uint)((long)min - max)));
		}

		public static Vector3 onUnitSphere {
			get {
				float z = Range(-1f, 1f);
				float t = Range(0f, 2f * Mathf.PI);
				float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
				return new Vector3(r * (float)Math.Cos(t), r * (float)Math.Sin(t), z);
			}
		}

		public static Vector3 insideUnitSphere {
			get { return onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0); }
		}
	}
}
