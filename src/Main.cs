/*
 * Main component that extends MainBase. On Awake it sets the frame rate, input and touch flags and
 * the current level ID, unless MainBase asked to skip this Awake. A restart request only sets a
 * flag. LateUpdate then reloads the level, so the load happens after the frame's updates have run.
 * ScaleAllGUITexts separately rescales every GUIText and GUITexture under /Root, including
 * inactive ones.
 */
using UnityEngine;



[AddComponentMenu("Scripts/Main/Main")]
public class Main : MainBase
{
	// Singleton inheritance specialization
	public new static Main		instance { get { return MainBase.instance as Main; } }


	// Debug
	public bool					m_DebugFreeSwitch0 = false;

	// Quality
	public float				m_ProceduralQuality = 1.0f;
	public bool					m_VerboseMeshGenerationBuffer = true;
	

	// Privates
	bool						m_bRestartCurrentLevel = false;

	///////////////////////////////////////////////////////////////////

	static bool		ms_bScaleAllGUITextsDone = false;
	
	/// <summary>
	/// Runs at most once per process, because the static flag is never reset. The scale is the
	/// tighter of the two screen ratios against 1152x720: 1920x1080 gives min(1.667, 1.5) = 1.5, so
	/// a 20-point font becomes 30.
	/// </summary>
	public static void ScaleAllGUITexts()
	{
		if(ms_bScaleAllGUITextsDone == true)
		{
			return;
		}
		ms_bScaleAllGUITextsDone = true;

		float	x = Screen.width / 1152.0f;
		float	y = Screen.height / 720.0f;
		float	scale = Mathf.Min(x , y);

		GameObject		root;
		GUIText[]		list;

		root = GameObject.Find("/Root");

		list = root.GetComponentsInChildren<GUIText>(true);
		for(int i = 0 , count = list.Length ; i < count ; ++i)
		{
			list[i].fontSize = Mathf.FloorToInt(list[i].fontSize * scale);
		}

		{
			GUITexture[]		textureList;

			textureList = root.GetComponentsInChildren<GUITexture>(true);
			for(int i = 0 , count = textureList.Length ; i < count ; ++i)
			{
				Rect			pixelInset = textureList[i].pixelInset;
				int				sign;
				int				sign2;

				// Insets no larger than one pixel on both axes keep their size and position.
				if(Mathf.Abs(pixelInset.width) <= 1.0f && Mathf.Abs(pixelInset.height) <= 1.0f)
				{
					continue;
				}
				sign = (pixelInset.width == 0.0f) ? 0 : ((Mathf.Sign(pixelInset.width) < 0.0f) ? -1 : 1);
				sign2 = (pixelInset.height == 0.0f) ? 0 : ((Mathf.Sign(pixelInset.height) < 0.0f) ? -1 : 1);

				pixelInset.width = Mathf.RoundToInt(pixelInset.width * scale);
				pixelInset.height = Mathf.RoundToInt(pixelInset.height * scale);
				// Stops a nonzero size from rounding to zero. Width 3 at scale 0.1 rounds to 0 and
				// is raised back to 1, or to -1 if it was negative. A zero width stays zero.
				if(sign < 0)
				{
					pixelInset.width = Mathf.Min(sign , pixelInset.width);
				}
				else
				{
					pixelInset.width = Mathf.Max(sign , pixelInset.width);
				}
				if(sign2 < 0)
				{
					pixelInset.height = Mathf.Min(sign2 , pixelInset.height);
				}
				else
				{
					pixelInset.height = Mathf.Max(sign2 , pixelInset.height);
				}

				pixelInset.x = Mathf.RoundToInt(pixelInset.x * scale);
				pixelInset.y = Mathf.RoundToInt(pixelInset.y * scale);
				textureList[i].pixelInset = pixelInset;
			}
		}
	}
	
	////////////////////////////////////////////////

	void Awake()
	{
		base.Awake();
		
		if(m_bIgnoreThisAwake)
		{
			return;
		}
		Application.targetFrameRate = 60;

		InputTouch.m_bUseMouseRaw = false;

		TouchManager.ms_bHandleGO = false;

		Level.AutoInitLevelID();

		MyDebug.ms_DebugDisplay = 0;
		if(Road.isShapeIcon())
		{
			MyDebug.ms_DebugDisplay = 0;
		}

		if(Debug.isDebugBuild)
		{
			Debug.developerConsoleVisible = true;
		}
	}

	void Update()
	{
		base.Update();
	}

	////////////////////////////////////////////////

	public void RestartCurrentLevel()
	{
		m_bRestartCurrentLevel = true;
	}

	void LateUpdate()
	{
		base.LateUpdate();
		
		if(m_bRestartCurrentLevel == true)
		{
			ELevel		level = Level.ID;

			// A zero-valued ID is replaced by the next enum value before loading.
			if(level == default(ELevel))
			{
				level++;
			}
			LoadLevel(level);

			m_bRestartCurrentLevel = false;
		}
	}

	protected new void OnGUI()
	{
		base.OnGUI();
	}
}
