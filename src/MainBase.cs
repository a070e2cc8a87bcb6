#define DEBUG_INFO
using System;
using UnityEngine;

/// <summary>
/// For cross-scene use
/// </summary>
[AddComponentMenu("Scripts/System/MainBase")]
public class MainBase : MonoBehaviour
{
	public static MainBase instance
	{
		get;
		protected set;
	}

	protected bool m_bFirstStartDone = false;
	protected bool m_bFirstCameraStartDone = false;
	protected bool m_bLoadLevelGameStartDone = false;

	protected bool m_bIgnoreThisAwake = false;

	public Game m_Game = new Game();

	public static float ms_ReferenceFps = 60.0f;

	protected void OnDestroy()
	{
		if (this != instance)
		{
			return;
		}

		m_Game.OnDestroy();

        TouchManager.instance.OnDestroy();

		Helpers.GarbageCollection();
	}

	protected void Awake()
	{
        if ( null != instance )
        {
            Helpers.CancelAwake( this );
            m_bIgnoreThisAwake = true;
            return;
        }
        m_bIgnoreThisAwake = false;

        DontDestroyOnLoad(gameObject);
		instance = this;

        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;

        TouchManager.instance.Awake();

		m_Game.Awake();

#if DEBUG_INFO
		MyProfiler.Awake();
#endif
	}

	protected void Start()
	{
		TouchManager.instance.Start();

		m_Game.Start();

		m_bFirstStartDone = true;
	}

	protected void OnGUI()
	{
#if DEBUG_INFO
        MyDebug.OnGUI();
#endif
	}

	public static float rTime { get; protected set; }

	public static float CpuRatioTime(float deltaTime)
	{
		if (deltaTime <= 0.0f)
		{
			return (1.0f);
		}

		return deltaTime / (1.0f / ms_ReferenceFps);
	}

	protected void Update()
	{
		rTime = CpuRatioTime(Time.deltaTime);

#if DEBUG_INFO
		MyDebug.Update();
#endif

		TouchManager.instance.Update();

		if (m_bLoadLevelGameStartDone)
		{
			m_Game.Update();
		}
	}

	protected void FixedUpdate()
	{
		if (m_bLoadLevelGameStartDone)
		{
			m_Game.FixedUpdate();
		}

#if DEBUG_INFO
		MyProfiler.FixedUpdate();
#endif
	}

	protected void LateUpdate()
	{
		if (m_bLoadLevelGameStartDone)
		{
			m_Game.LateUpdate();
		}
#if DEBUG_INFO
        MyProfiler.LateUpdate();
#endif

        if (Input.GetKeyUp(KeyCode.F12))
        {
            Application.CaptureScreenshot("Screenshot/Screenshot_" + System.DateTime.Now.ToString ("yyyy-MM-dd_HH-mm-ss") + ".png", 1);
        }
	}

	public void OnMainCameraStart()
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log("MainBase::OnMainCameraStart");
		}

		if (!m_bFirstStartDone)
		{
			return;
		}

		if (Debug.isDebugBuild)
		{
			Debug.Log("MainBase::OnMainCameraStart 1");
		}

		if (m_bLoadLevelGameStartDone)
		{
			return;
		}

		if (Debug.isDebugBuild)
		{
			Debug.Log("MainBase::OnMainCameraStart 2:" + m_bFirstCameraStartDone);
		}

		if (m_bFirstCameraStartDone)
		{
			m_Game.Start();
		}
		m_bFirstCameraStartDone = true;

		m_bLoadLevelGameStartDone = true;

#if DEBUG_INFO
		MyDebug.Reset();
#endif
	}

	public static bool ms_IsWaitingForLevelLoad = false;

	private void OnLevelWasLoaded(int level)
	{
		ms_IsWaitingForLevelLoad = false;

		if (Debug.isDebugBuild)
		{
			Debug.Log("OnLevelWasLoaded");
		}
	}

	void OnEnable()
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log("Main OnEnable");
		}
	}

	/// <summary>
	/// checks if it's there is a level loading in progress
	/// </summary>
	public bool IsLoadingLevel()
	{
		return ms_IsWaitingForLevelLoad || Application.isLoadingLevel;
	}

	/// <summary>
	/// used before loading a level. sends a message to elements to clean up
	/// </summary>
	public void LoadLevel(ELevel levelID)
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log("Load level " + levelID.ToString());
		}

		if (IsLoadingLevel())
		{
			return;
		}

        TouchManager.instance.CleanUpBeforeLevelChange();

		m_Game.CleanUpBeforeLevelChange();

		Helpers.GarbageCollection();

		ms_IsWaitingForLevelLoad = true;

		m_bLoadLevelGameStartDone = false;

		Level.Load(levelID);
	}
}
