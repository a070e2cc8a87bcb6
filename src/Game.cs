/*
 * Drives the game flow as a singleton. Awake publishes instance and caches the HUD and sun flare
 * objects, and each Update advances the press-start, game-over and restart sequences: small
 * integer counters that wait on camera fades and screens. IsGamePlayRunning is true only while all
 * four counters are zero, and PressStart, GameOver and Restart do nothing otherwise, so a sequence
 * must zero its own counter before starting the next. The first Update calls PressStart. The
 * press-start sequence ends in Restart, and game over returns either to Restart or to PressStart.
 */
using UnityEngine;
using System;

public class Game {
#region members
    private GameObject 			m_HudGO;
    private GameObject 			m_SunFlareGO;
    private GameObject 			m_SunSubFlareGO;
    private Vector3				m_SunFlareInitEulers;
    private LensFlare 			m_SunFlareGame;
    private LensFlare 			m_SunFlareMenu;
    private float				m_SunFlareGameBrightnessInit;
    private float				m_SunFlareMenuBrightnessInit;
    private Color				m_SunFlareGameColorInit;
    private Color				m_SunFlareMenuColorInit;
    private int 				m_RestartSequence = 0;
    private int 				m_NextLevelSequence = 0;
    private float 				m_NextLevelNextTime = 0.0f;
    private 	int				m_PressStartSequence = 0;
    private 	bool			m_GameOverQuickRestart = false;
    private 	int				m_GameOverSequence = 0;
	private	GUIText				m_FpsText;
    private bool                m_bFirstUpdateDone = false;
	
    public static Game instance { get; protected set; }

    #endregion members

    #region methods

    /// <summary>
    /// Always returns false, so every screenshot-mode branch in this class is skipped.
    /// </summary>
    public static bool IsScreenShotMode()
    {
        return false;
    }
    public GameObject   GetHUD() { return m_HudGO; }
    public void	        OnDestroy()
    {
		if( UnityEngine.Debug.isDebugBuild )
			UnityEngine.Debug.Log( "Game OnDestroy" );
        instance = null;
    }
	
	/// <summary>
	/// Calls DestroyPools(false) only when Level.ID is ELevel.main.
	/// </summary>
	public void CleanUpBeforeLevelChange()
	{
		if( UnityEngine.Debug.isDebugBuild )
			UnityEngine.Debug.Log( "Game CleanUpBeforeLevelChange" );
		if( ELevel.main == Level.ID )
		{
			DestroyPools(false);
		}
	}
	
	public void DestroyPools(bool bFinalDestroy)
	{
	}
    /// <summary>
    /// Caches the flare's initial angles, brightness and colours, which the flare setters scale
    /// from. The SunFlare object and its Sub, GameFlare and MenuFlare children must exist, or the
    /// chained lookups throw.
    /// </summary>
    public void	        Awake()
    {
		if( UnityEngine.Debug.isDebugBuild )
			UnityEngine.Debug.Log( "Game AWake" );
        instance = this;
        m_HudGO = GameObject.Find("/Root/HUD");
        if (Road.isShapeIcon() || IsScreenShotMode())
            QualitySettings.antiAliasing = 8;
        m_SunFlareGO = GameObject.Find("/Root/SunFlare");
        m_SunFlareInitEulers = m_SunFlareGO.transform.localEulerAngles;
        m_SunSubFlareGO = m_SunFlareGO.transform.FindChild("Sub").gameObject;
        m_SunFlareGame = m_SunSubFlareGO.transform.FindChild("GameFlare").GetComponent<LensFlare>();
        m_SunFlareGameBrightnessInit = m_SunFlareGame.brightness;
        m_SunFlareGameColorInit = m_SunFlareGame.color;
        m_SunFlareMenu = m_SunSubFlareGO.transform.FindChild("MenuFlare").GetComponent<LensFlare>();
        m_SunFlareMenuBrightnessInit = m_SunFlareMenu.brightness;
        m_SunFlareMenuColorInit = m_SunFlareMenu.color;
    }

    public void	Start()
    {
		if( UnityEngine.Debug.isDebugBuild )
			UnityEngine.Debug.Log( "Game Start" );

        InitFpsText();

        // Fades in from black over 2 seconds unless a fade is already running.
        if( !MainCamera.instance.m_Fade.IsFading() )
        {
            MainCamera.instance.m_Fade.StartFadeFromColor( Color.black, 2.0f, false);
        }

    }
	/// <summary>
	/// Shows one of the two flares. Game mode also restores the initial angles, while menu mode
	/// keeps whatever SetFlareEulerAngles last set.
	/// </summary>
	public void SetSubFlareType(bool bGame)
	{
        if( bGame )
        {
            m_SunFlareGame.gameObject.SetActive(true);
            m_SunFlareMenu.gameObject.SetActive(false);
            m_SunFlareGO.transform.localEulerAngles = m_SunFlareInitEulers;
        }
        else
        {
            m_SunFlareGame.gameObject.SetActive(false);
            m_SunFlareMenu.gameObject.SetActive(true);
        }
	}
    /// <summary>
    /// Returns the previous active state so callers can restore it.
    /// </summary>
    public bool EnableSubFlare(bool b)
    {
        bool bPrevState = m_SunSubFlareGO.activeSelf;
        m_SunSubFlareGO.SetActive(b);
        return bPrevState;
    }
	/// <summary>
	/// f is clamped to 0..1 and scales the brightness cached in Awake; for example, f = 1.5 gives
	/// the initial brightness and f = 0.5 gives half of it.
	/// </summary>
	public void SetSubFlareBrightness(bool bGame, float f)
	{
        if( bGame )
        {
            m_SunFlareGame.brightness = m_SunFlareGameBrightnessInit * Mathf.Clamp01(f);
        }
        else
        {
            m_SunFlareMenu.brightness = m_SunFlareMenuBrightnessInit * Mathf.Clamp01(f);
        }
	}
	/// <summary>
	/// Multiplying a Color by the clamped f scales all four channels, alpha included.
	/// </summary>
	public void SetSubFlareColorIntensity(bool bGame, float f)
	{
        if (bGame)
        {
            m_SunFlareGame.color = m_SunFlareGameColorInit * Mathf.Clamp01(f);
        }
        else
        {
            m_SunFlareMenu.color = m_SunFlareMenuColorInit * Mathf.Clamp01(f);
        }
	}
	public void SetFlareEulerAngles(Vector3 angs )
	{
		m_SunFlareGO.transform.localEulerAngles = angs;
	}
    /// <summary>
    /// Scans finger IDs 0 through the current maximum inclusive, skipping IDs with no touch, and
    /// stops at the first released touch.
    /// </summary>
    public bool IsAnyKeyUp()
    {
        TouchManager tm = TouchManager.instance;

        int maxId = tm.GetCurrentMaxFingerID();
        for (int i = 0; i <= maxId; i++)
        {
            InputTouch.Touch t = tm.SearchTouchWithFingerId(i);
            if (null == t)
                continue;
            if (t.IsTouchUp())
                return true;
        }
        return false;
    }
    /// <summary>
    /// Same scan as IsAnyKeyUp, but true on the first touch still held.
    /// </summary>
    public bool IsAnyKey()
    {
        TouchManager tm = TouchManager.instance;
        int maxId = tm.GetCurrentMaxFingerID();
        for (int i = 0; i <= maxId; i++)
        {
            InputTouch.Touch t = tm.SearchTouchWithFingerId(i);
            if (null == t)
                continue;
            if (t.IsHeld())
                return true;
        }
        return false;
    }

    /// <summary>
    /// Shows or hides road, ball and HUD. In shape-icon mode the ball is hidden and the HUD kept
    /// off whatever b is.
    /// </summary>
    private void    ActiveGameItems(bool b)
    {
        Road.instance.gameObject.SetActive(b);
        Ball.instance.gameObject.SetActive(b);
        if (Road.isShapeIcon())
        {
            Ball.instance.Hide();
            m_HudGO.SetActive(false);
        }
        else
        {
            m_HudGO.SetActive(b);
        }

        SetSubFlareType(b);
        // Enabling hides both screens and resets the ball before and after the road reset, then
        // forces a garbage collection. Disabling only resets the road with false.
        if( b )
        {
            GameOverScreen.instance.gameObject.SetActive(false);
            PressStartScreen.instance.gameObject.SetActive(false);
            Ball.instance.ResetBeforeRoad();
            Road.instance.Reset(true);
            Ball.instance.Reset();
            System.GC.Collect();
        }
        else
        {
            Road.instance.Reset(false);
        }
    }
    /// <summary>
    /// Only sets the counter; UpdateRestart does the work, later in the same Update when requested
    /// from UpdatePressStart or UpdateGameOver.
    /// </summary>
    public void	Restart()
    {
        if (false == IsGamePlayRunning())
            return;

        m_RestartSequence = 1;
    }
    private void	UpdateRestart()
    {
        if( 0 == m_RestartSequence )
            return;
        if (1 == m_RestartSequence)
        {
            // The counter goes to 2 and back to 0 within this block, so the restart completes in
            // one pass.
            m_RestartSequence++;
            ActiveGameItems(true);
            MainCamera.instance.Reset();
            MainCamera.instance.m_Fade.StartFadeFromColor( Color.white, 1.0f, false);
            MainAudioManager.instance.PlayGameMusic(true);
            m_RestartSequence = 0;
        }
    }
    public void NextLevel()
    {
        if (false == IsGamePlayRunning())
            return;
        if (0 != m_NextLevelSequence)
            return;
    }
    public void UpdateNextLevel()
    {
        if (0 == m_NextLevelSequence)
            return;
    }

    /// <summary>
    /// True only when none of the press-start, game-over, restart or next-level sequences is in
    /// progress.
    /// </summary>
    public bool IsGamePlayRunning()
    {
        return (0 == m_GameOverSequence && 0 == m_RestartSequence && 0 == m_PressStartSequence && 0 == m_NextLevelSequence);
    }

    /// <summary>
    /// State 1 waits for the press-start screen to finish with no fade running, then fades to
    /// white. State 2 waits for that fade, then hides the screen and restarts.
    /// </summary>
    public void UpdatePressStart()
    {
        if (0 == m_PressStartSequence)
            return;
        if (1 == m_PressStartSequence)
        {
            if (PressStartScreen.instance.IsDone() && !MainCamera.instance.m_Fade.IsFading() )
            {
                MainCamera.instance.m_Fade.StartFadeToColor(Color.white, 1.0f, false);
                m_PressStartSequence = 2;
            }
        }
        else if (2 == m_PressStartSequence)
        {
            if (!MainCamera.instance.m_Fade.IsFading())
            {
                // Zeroed before Restart, which would otherwise return early because
                // IsGamePlayRunning is false.
                m_PressStartSequence = 0;
                PressStartScreen.instance.gameObject.SetActive(false);
                Restart();
            }
        }
    }

    /// <summary>
    /// Hides game items, shows the press-start screen and fades in from the camera's fade colour
    /// unless a fade is already running.
    /// </summary>
    public void PressStart()
    {
        if (false == IsGamePlayRunning())
            return;
        ActiveGameItems(false);
        m_PressStartSequence = 1;
        PressStartScreen.instance.gameObject.SetActive(true);
        MainCamera.instance.Reset();
        if( !MainCamera.instance.m_Fade.IsFading() )
        {
            MainCamera.instance.m_Fade.StartFadeFromColor(MainCamera.instance.m_FadeColor, 1.0f, false);
        }
    }

    public bool wasGameOverQuickRestart()
    {
        return m_GameOverQuickRestart;
    }

    /// <summary>
    /// The quick-restart flag is passed to the fade-out and remembered for UpdateGameOver and
    /// wasGameOverQuickRestart.
    /// </summary>
    public void GameOver( bool bQuickRestart )
    {
        if (false == IsGamePlayRunning())
            return;
        m_GameOverQuickRestart = bQuickRestart;
        MainCamera.instance.m_Fade.StartFadeToColor(Color.white, 1.0f, bQuickRestart );
        m_GameOverSequence = 1;
        MainAudioManager.instance.StopGameSounds();
        MainAudioManager.instance.StopGameMusic(true);
    }
    /// <summary>
    /// State 1 waits for the white fade-out, then either restarts at once or shows the game-over
    /// screen and fades back in. State 2 waits for the screen, then fades to the camera fade
    /// colour. State 3 waits for that fade and returns to press-start.
    /// </summary>
    public void	UpdateGameOver()
    {
        if (0 == m_GameOverSequence)
            return;
        if (1 == m_GameOverSequence)
        {
            if (MainCamera.instance.m_Fade.IsFading())
                return;

            if (m_GameOverQuickRestart)
            {
                m_GameOverSequence = 0;
                Restart();
                return;
            }
            MainCamera.instance.Reset();
            ActiveGameItems(false);
            GameOverScreen.instance.gameObject.SetActive(true);
            m_GameOverSequence = 2;
            MainCamera.instance.m_Fade.StartFadeFromColor( Color.white, 1.0f, false);
        }
        // Not an else-if, so a switch to state 2 is checked in the same call.
        if (2 == m_GameOverSequence)
        {
            if (GameOverScreen.instance.IsDone())
            {
                MainCamera.instance.m_Fade.StartFadeToColor(MainCamera.instance.m_FadeColor, 0.5f, false);
                m_GameOverSequence = 3;
            }
        }
        else if (3 == m_GameOverSequence)
        {
            if (MainCamera.instance.m_Fade.IsFading())
                return;
            // Zeroed before PressStart so its IsGamePlayRunning check passes.
            m_GameOverSequence = 0;
            GameOverScreen.instance.gameObject.SetActive(false);
            PressStart();
        }
    }

    /// <summary>
    /// The FPS text is kept only in debug builds outside screenshot and shape-icon modes. Otherwise
    /// the object is disabled and m_FpsText stays null, which turns UpdateFpsText into a no-op.
    /// </summary>
    private void InitFpsText()
    {
        GameObject go = GameObject.Find("/Root/FPS");
        if( null == go )
            return;

        if (! UnityEngine.Debug.isDebugBuild || IsScreenShotMode() || Road.isShapeIcon() )
        {
            go.SetActive(false);
            return;
        }
        m_FpsText = go.guiText;
    }
    private void UpdateFpsText()
    {
        if( null == m_FpsText )
            return;
        // Text is visible only while the debug display level is 0.
        bool bDisplay = ( MyDebug.ms_DebugDisplay == 0);
        if( bDisplay != m_FpsText.enabled )
            m_FpsText.enabled = bDisplay;
        if( m_FpsText.enabled )
            m_FpsText.text = "Fps:"+MyDebug.GetFps();
    }

	public void Update()
    {
        if( !m_bFirstUpdateDone )
        {
            m_bFirstUpdateDone = true;
            PressStart();
        }

        // Debug builds only. A touch-down of finger 0 with x under 64 and Screen.height minus y
        // under 64 steps the debug display. One within 60 pixels of Screen.width, with the same y
        // test and y above 0, toggles debug pause.
        if (UnityEngine.Debug.isDebugBuild )
	    {

            InputTouch.Touch t0 = TouchManager.instance.SearchTouchWithFingerId( 0 );
            if (null != t0 && t0.IsTouchDown())
            {
                if (t0.position.x < 64  )
                {
                    if (UnityEngine.Screen.height - t0.position.y < 64)
                    {
                        MyDebug.IncDebugDisplay();
                    }
                }
            }
                    
            UpdateFpsText();
            if (null != t0 && t0.IsTouchDown())
            {
                if (t0.position.x > UnityEngine.Screen.width - 60)
                {
                    if (t0.position.x < UnityEngine.Screen.width)
                    {
                        if (UnityEngine.Screen.height - t0.position.y < 64)
                        {
                            if (t0.position.y > 0)
                            {
                                MyDebug.SwitchDebugPause();
                            }
                        }
                    }
                }
            }
        }
        // A Restart requested by the press-start or game-over update is carried out by
        // UpdateRestart in the same frame, because it runs last.
        UpdatePressStart();
        UpdateGameOver();
        UpdateRestart();
        if( false == instance.IsGamePlayRunning() )
		    return;
	}

	public void FixedUpdate()
	{

	}

	public void LateUpdate()
	{
	}

	[System.Diagnostics.ConditionalAttribute("UNITY_EDITOR")]
	public void	OnGUI()
	{
	}

    #endregion methods
}
