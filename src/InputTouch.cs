using UnityEngine;

/// <summary>
/// The game's view of a finger: its pixel position and whether it went down, is held or went up
/// this frame. TouchManager fills one Touch per finger id.
/// </summary>
public class InputTouch
{
	public static bool	m_bUseMouseRaw = false;

	public class Touch
	{
		public int		m_FingerId;
		/// <summary>Pixels from the bottom-left of the screen.</summary>
		public Vector2	position;
		public bool		m_bDown;
		public bool		m_bHeld;
		public bool		m_bUp;

		public Touch(int fingerId)
		{
			m_FingerId = fingerId;
		}

		/// <summary>Began this frame.</summary>
		public bool		IsTouchDown()
		{
			return m_bDown;
		}

		/// <summary>Down and not ended.</summary>
		public bool		IsHeld()
		{
			return m_bHeld;
		}

		/// <summary>Ended this frame.</summary>
		public bool		IsTouchUp()
		{
			return m_bUp;
		}

		/// <summary>Position relative to the screen centre, in pixels.</summary>
		public Vector2	CpuCenteredPos()
		{
			return new Vector2(position.x - Screen.width * 0.5f, position.y - Screen.height * 0.5f);
		}

		/// <summary>CpuCenteredPos over half the screen size: -1..1 on each axis.</summary>
		public Vector2	CpuCenteredRatioPos()
		{
			Vector2 p = CpuCenteredPos();
			return new Vector2(p.x / (Screen.width * 0.5f), p.y / (Screen.height * 0.5f));
		}
	}
}
