/*
 * Returns fixed RGB colours (white, black, mid-grey at 0.5, and red) with the caller's alpha,
 * which is passed through unclamped.
 */
using UnityEngine;

/// <summary>
/// Plain colours with a given alpha.
/// </summary>
public static class MyColorAlpha
{
	public static Color white(float alpha)
	{
		return new Color(1.0f, 1.0f, 1.0f, alpha);
	}

	public static Color black(float alpha)
	{
		return new Color(0.0f, 0.0f, 0.0f, alpha);
	}

	public static Color grey(float alpha)
	{
		return new Color(0.5f, 0.5f, 0.5f, alpha);
	}

	public static Color red(float alpha)
	{
		return new Color(1.0f, 0.0f, 0.0f, alpha);
	}
}
