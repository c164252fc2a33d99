// Stand-in for the Unity engine: Random, a seedable source of numbers.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random();

		public static int seed
		{
			set { rng = new System.Random(value); }
		}

		public static float value
		{
			get { return (float)rng.NextDouble(); }
		}

		// Unity: int form excludes max, float form includes it.
		public static int Range(int min, int max)
		{
			return max > min ? rng.Next(min, max) : min;
		}

		public static float Range(float min, float max)
		{
			return min + (float)rng.NextDouble() * (max - min);
		}
	}
}
