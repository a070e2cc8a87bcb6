// Stand-in for the engine's Camera (plain, own code): a perspective projection from the transform, for the
// points the game converts; nothing is rendered.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Looks down its +z with fieldOfView (vertical, degrees) over the whole screen. Screen points are
	/// pixels from the bottom-left, viewport points 0..1; z is the distance along the camera's forward.
	/// </summary>
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;

		public float aspect { get { return (float)Screen.width / Screen.height; } }

		/// <summary>
		/// The first enabled camera on an active object, in creation order.
		/// </summary>
		public static Camera main
		{
			get
			{
				foreach (Object o in ms_Live)
				{
					Camera c = o as Camera;
					if (c != null && !c.m_Destroyed && c.enabled && c.gameObject.activeInHierarchy && !c.gameObject.isPrefab)
					{
						return c;
					}
				}
				return null;
			}
		}

		float tanHalfFov { get { return (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0); } }

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float t = l.z * tanHalfFov;
			return new Vector3((l.x / (t * aspect) + 1f) * 0.5f * Screen.width, (l.y / t + 1f) * 0.5f * Screen.height, l.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float t = position.z * tanHalfFov;
			Vector3 l = new Vector3((position.x * 2f - 1f) * t * aspect, (position.y * 2f - 1f) * t, position.z);
			return transform.position + transform.rotation * l;
		}
	}
}
