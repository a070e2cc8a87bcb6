using UnityEngine;

public class CatmullRomSpline {

	// This function will generate a point on the spline by receiving B-spline matrix points and given time
	public static Vector3 CpuPoint(Vector3 P0, Vector3 P1, Vector3 P2, Vector3 P3, float t)
	{
        float t2 = t * t;
        float t3 = t2 * t;

        // At t=0 this yields P1 and at t=1 it yields P2; P0 and P3 only set the tangents.
        return 0.5f * (2.0f*P1 + (-P0+P2)*t + (2.0f*P0 - 5.0f*P1 + 4.0f*P2 - P3)*t2 + (-P0 + 3.0f*P1- 3.0f*P2 + P3)*t3);
	}
}
