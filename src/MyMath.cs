using UnityEngine;

/// <summary>
/// Small maths helpers.
/// </summary>
public static class MyMath
{
	/// <summary>+1 or -1, evenly.</summary>
	public static float RandomSignFloat()
	{
		return Random.value < 0.5f ? -1.0f : 1.0f;
	}

	/// <summary>Normalizes the three axis columns: the matrix keeps rotation and translation.</summary>
	public static void RemoveScaleInMatrix(ref Matrix4x4 m)
	{
		for (int c = 0; c < 3; c++)
		{
			float len = Mathf.Sqrt(m[0, c] * m[0, c] + m[1, c] * m[1, c] + m[2, c] * m[2, c]);
			if (len > 0.0f)
			{
				for (int r = 0; r < 3; r++)
				{
					m[r, c] /= len;
				}
			}
		}
	}
}
