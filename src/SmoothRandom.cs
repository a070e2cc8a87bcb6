using UnityEngine;

// Generates smoothed pseudo random values using a fractal noise algorithm
// The everall range of this noise method is between -0.7 and 0.7
public class SmoothRandom {
    static FractalNoise s_Noise;
    public static Vector3 GetVector3(float speed) {
        float x = Time.time * 0.01f * speed;

        // Different offsets give each axis its own curve.
        return new Vector3(Get().HybridMultifractal(x, 15.73f, 0.58f), Get().HybridMultifractal(x, 63.94f, 0.58f), Get().HybridMultifractal(x, 0.2f, 0.58f));
    }
    /// <summary>
    /// Scales time by a further 0.01, so it varies 100 times slower than GetVector3 at the same
    /// speed.
    /// </summary>
    public static float Get(float speed) {
        float x = Time.time * 0.01f * speed;
        return Get().HybridMultifractal(x * 0.01f, 15.7f, 0.65f);
    }

    static FractalNoise Get() {
        if (s_Noise == null) {
            s_Noise = new FractalNoise(1.27f, 2.04f, 8.36f);
        }
        return s_Noise;
    }
}
