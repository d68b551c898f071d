// Stand-in for the Unity engine's float maths and random numbers, with the members the game calls.
using System;

namespace UnityEngine {
	public static class Mathf {
		public static int RoundToInt(float f) => (int)Math.Round(f);
		public static int FloorToInt(float f) => (int)Math.Floor(f);
		public static float Floor(float f) => (float)Math.Floor(f);
		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Cos(float f) => (float)Math.Cos(f);
		public static float Sqrt(float f) => (float)Math.Sqrt(f);
		public static float Min(float a, float b) => Math.Min(a, b);
		public static float Max(float a, float b) => Math.Max(a, b);
		public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
	}

	/// <summary>A small generator of its own (splitmix64), whose state can be read and set back.</summary>
	public static class Random {
		public struct State {
			internal ulong seed;
		}

		static State current = new State { seed = (ulong)DateTime.Now.Ticks };

		public static State state {
			get => current;
			set => current = value;
		}

		public static void InitState(int seed) => current.seed = (ulong)seed;

		static ulong Next() {
			ulong z = current.seed += 0x9E3779B97F4A7C15;
			z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9;
			z = (z ^ (z >> 27)) * 0x94D049BB133111EB;
			return z ^ (z >> 31);
		}

		/// <summary>A number from 0 up to, not including, 1.</summary>
		public static float value => (Next() >> 40) / (float)(1 << 24);

		/// <summary>From min up to, not including, max.</summary>
		public static int Range(int min, int max) => max > min ? min + (int)(Next() % (ulong)(max - min)) : min;

		public static float Range(float min, float max) => min + (max - min) * value;
	}
}
