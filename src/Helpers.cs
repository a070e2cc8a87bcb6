using UnityEngine;

/// <summary>
/// Small shared helpers.
/// </summary>
public static class Helpers
{
	/// <summary>A second copy of a kept-alive singleton removes its own GameObject.</summary>
	public static void CancelAwake(MonoBehaviour behaviour)
	{
		Object.Destroy(behaviour.gameObject);
	}

	public static void GarbageCollection()
	{
		System.GC.Collect();
	}

	/// <summary>Sets array[first..last], last included.</summary>
	public static void Fill<T>(T[] array, int first, int last, T value)
	{
		for (int i = first; i <= last; i++)
		{
			array[i] = value;
		}
	}

	/// <summary>Stops the behaviour's rigidbody: no velocity, no spin.</summary>
	public static void ResetPhysic(MonoBehaviour behaviour)
	{
		Rigidbody body = behaviour.rigidbody;
		body.velocity = Vector3.zero;
		body.angularVelocity = Vector3.zero;
	}
}
