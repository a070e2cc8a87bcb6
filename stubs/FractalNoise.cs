// Stand-in (own code): small replacement of the outside noise class that SmoothRandom calls.
// A hybrid multifractal summed over a small 2D gradient noise, centred on 0: about -0.7..0.7,
// the range SmoothRandom's header gives.
using System;

public class FractalNoise
{
	const int Size = 256;
	const int Seed = 12345;

	static readonly int[] s_Perm = MakePermutation();

	readonly float[] m_Weights;
	readonly float m_Lacunarity;
	readonly float m_Octaves;

	public FractalNoise(float h, float lacunarity, float octaves)
	{
		m_Lacunarity = lacunarity;
		m_Octaves = octaves;
		m_Weights = new float[(int)octaves + 1];
		for (int i = 0; i < m_Weights.Length; i++)
		{
			m_Weights[i] = (float)Math.Pow(lacunarity, -h * i);
		}
	}

	public float HybridMultifractal(float x, float y, float offset)
	{
		int whole = (int)m_Octaves;
		float result = (Noise(x, y) + offset) * m_Weights[0];
		float weight = result;
		x *= m_Lacunarity;
		y *= m_Lacunarity;
		for (int i = 1; i < whole; i++)
		{
			if (weight > 1.0f)
			{
				weight = 1.0f;
			}
			float signal = (Noise(x, y) + offset) * m_Weights[i];
			result += weight * signal;
			weight *= signal;
			x *= m_Lacunarity;
			y *= m_Lacunarity;
		}
		float rest = m_Octaves - whole;
		if (rest > 0.0f)
		{
			result += rest * Noise(x, y) * m_Weights[whole];
		}
		return result - Flat(offset);
	}

	// The sum above when every noise value is 0: taking it off centres the result on 0.
	float Flat(float offset)
	{
		float result = offset * m_Weights[0];
		float weight = result;
		for (int i = 1; i < (int)m_Octaves; i++)
		{
			if (weight > 1.0f)
			{
				weight = 1.0f;
			}
			float signal = offset * m_Weights[i];
			result += weight * signal;
			weight *= signal;
		}
		return result;
	}

	// 2D gradient noise, about -0.7..0.7.
	static float Noise(float x, float y)
	{
		int xi = (int)Math.Floor(x);
		int yi = (int)Math.Floor(y);
		float fx = x - xi;
		float fy = y - yi;
		xi &= Size - 1;
		yi &= Size - 1;
		float g00 = Grad(xi, yi, fx, fy);
		float g10 = Grad(xi + 1, yi, fx - 1.0f, fy);
		float g01 = Grad(xi, yi + 1, fx, fy - 1.0f);
		float g11 = Grad(xi + 1, yi + 1, fx - 1.0f, fy - 1.0f);
		float u = Fade(fx);
		float v = Fade(fy);
		float a = g00 + u * (g10 - g00);
		float b = g01 + u * (g11 - g01);
		return a + v * (b - a);
	}

	// Dot product with one of 8 unit gradients picked by the hashed corner.
	static float Grad(int xi, int yi, float dx, float dy)
	{
		int h = s_Perm[(s_Perm[xi & (Size - 1)] + yi) & (Size - 1)] & 7;
		const float d = 0.70710678f;
		switch (h)
		{
			case 0: return dx;
			case 1: return -dx;
			case 2: return dy;
			case 3: return -dy;
			case 4: return (dx + dy) * d;
			case 5: return (dx - dy) * d;
			case 6: return (-dx + dy) * d;
			default: return (-dx - dy) * d;
		}
	}

	static float Fade(float t)
	{
		return t * t * t * (t * (t * 6.0f - 15.0f) + 10.0f);
	}

	// A shuffle of 0..255 from a fixed seed, so every run gets the same noise.
	static int[] MakePermutation()
	{
		int[] p = new int[Size];
		for (int i = 0; i < Size; i++)
		{
			p[i] = i;
		}
		Random random = new Random(Seed);
		for (int i = Size - 1; i > 0; i--)
		{
			int j = random.Next(i + 1);
			int t = p[i];
			p[i] = p[j];
			p[j] = t;
		}
		return p;
	}
}
