// Part of the MapMagic stand-in: seeded value noise the stand-in chunks draw their heights from (values 0..1).
using System;

namespace MapMagic {
	internal static class Noise {
		public static float fractal(int seed, float x, float z) {
			float sum = 0;
			float amp = 0.5f;
			float total = 0;
			for (int octave = 0; octave < 5; octave++) {
				sum += value(seed + octave * 131, x, z) * amp;
				total += amp;
				x *= 2;
				z *= 2;
				amp *= 0.5f;
			}
			return sum / total;
		}

		static float value(int seed, float x, float z) {
			int x0 = (int)Math.Floor(x);
			int z0 = (int)Math.Floor(z);
			float fx = smooth(x - x0);
			float fz = smooth(z - z0);
			float a = lerp(hash(seed, x0, z0), hash(seed, x0 + 1, z0), fx);
			float b = lerp(hash(seed, x0, z0 + 1), hash(seed, x0 + 1, z0 + 1), fx);
			return lerp(a, b, fz);
		}

		static float hash(int seed, int x, int z) {
			unchecked {
				uint h = (uint)seed * 374761393u + (uint)x * 668265263u + (uint)z * 2147483647u;
				h = (h ^ (h >> 13)) * 1274126177u;
				h ^= h >> 16;
				return (h & 0xffffff) / (float)0xffffff;
			}
		}

		static float smooth(float t) {
			return t * t * (3 - 2 * t);
		}

		static float lerp(float a, float b, float t) {
			return a + (b - a) * t;
		}
	}
}
