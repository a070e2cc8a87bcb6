// Stand-in for the engine's Random (plain, own code): a fixed-seed System.Random, so runs repeat.
namespace UnityEngine
{
	public static class Random
	{
		static int ms_Seed = 12345;
		static System.Random ms_Rng = new System.Random(ms_Seed);

		public static int seed
		{
			get { return ms_Seed; }
			set { ms_Seed = value; ms_Rng = new System.Random(value); }
		}

		// 0..1, both ends included
		public static float value
		{
			get { return (float)(ms_Rng.Next(0x1000001) / (double)0x1000000); }
		}

		// min..max, both ends included
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// min..max-1; min when the range is empty
		public static int Range(int min, int max)
		{
			return max > min ? ms_Rng.Next(min, max) : min;
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				Vector2 p;
				do
				{
					p = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
				}
				while (p.sqrMagnitude > 1f);
				return p;
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				Vector3 p;
				float sq;
				do
				{
					p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					sq = p.sqrMagnitude;
				}
				while (sq > 1f || sq < 1e-6f);
				return p / Mathf.Sqrt(sq);
			}
		}
	}
}
