using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps one InputTouch.Touch per finger id from the engine's touches. A finger that ended stays
/// for the frame it ended (IsTouchUp) and is gone on the next Update.
/// </summary>
public class TouchManager
{
	private static TouchManager			ms_Instance = null;
	public static bool					ms_bHandleGO = false;

	private List<InputTouch.Touch>		m_Touches = new List<InputTouch.Touch>();

	public static TouchManager instance
	{
		get
		{
			if (null == ms_Instance)
			{
				ms_Instance = new TouchManager();
			}
			return ms_Instance;
		}
	}

	public void Awake()
	{
		m_Touches.Clear();
	}

	public void Start()
	{
	}

	public void OnDestroy()
	{
		m_Touches.Clear();
	}

	public void CleanUpBeforeLevelChange()
	{
		m_Touches.Clear();
	}

	public void Update()
	{
		m_Touches.RemoveAll(t => t.m_bUp);
		foreach (InputTouch.Touch t in m_Touches)
		{
			t.m_bDown = false;
		}

		for (int i = 0; i < Input.touchCount; i++)
		{
			Touch it = Input.GetTouch(i);
			InputTouch.Touch t = SearchTouchWithFingerId(it.fingerId);
			if (null == t)
			{
				t = new InputTouch.Touch(it.fingerId);
				m_Touches.Add(t);
			}
			t.position = it.position;
			switch (it.phase)
			{
			case TouchPhase.Began:
				t.m_bDown = true;
				t.m_bHeld = true;
				break;
			case TouchPhase.Moved:
			case TouchPhase.Stationary:
				t.m_bHeld = true;
				break;
			default:	// Ended, Canceled
				t.m_bHeld = false;
				t.m_bUp = true;
				break;
			}
		}
	}

	/// <summary>The highest finger id in use, -1 with none.</summary>
	public int GetCurrentMaxFingerID()
	{
		int max = -1;
		foreach (InputTouch.Touch t in m_Touches)
		{
			max = Mathf.Max(max, t.m_FingerId);
		}
		return max;
	}

	/// <summary>The touch of that finger, null with none.</summary>
	public InputTouch.Touch SearchTouchWithFingerId(int fingerId)
	{
		return m_Touches.Find(t => t.m_FingerId == fingerId);
	}
}
