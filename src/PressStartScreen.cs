/*
 * Runs the title screen. Start finds the child GUI elements by path, shifts the icon layout under
 * Game Center, restores the saved audio mode and then deactivates the object. While the object is
 * active, each Update refreshes the icons and follows game-services authentication, then animates
 * the ring through UpdateSubGO. It then sends the lifted finger-0 touch to the leaderboard,
 * achievement, sign-in, audio or gyro icons, or to the title and centre area. A touch on the title
 * or centre sets the done flag and starts an outro that shrinks the ring and flies it away. Other
 * code polls IsDone, and the static instance is valid between Awake and OnDestroy.
 */
using UnityEngine;

public class PressStartScreen : MonoBehaviour
{
    public Texture  m_GCenter_LeaderboardTexture    = null;
    public Texture  m_GCenter_AchievementTexture    = null;

	public Color m_ColorOn = MyColorAlpha.white( 0.5f );
	public Color m_ColorOff = MyColorAlpha.grey( 0.5f );
	public Color m_ColorActive = MyColorAlpha.red( 0.5f );
    public Color m_TitleTimeDestColor = Color.white;

    GameObject      m_RingGO;
    /// <summary>
    /// Initial local transform of the ring, captured in Start after the 1.5x enlargement;
    /// UpdateSubGO animates relative to these values.
    /// </summary>
    Quaternion      m_RingInitRot;
    Vector3         m_RingInitPos;
    Vector3         m_RingInitSca;
    /// <summary>
    /// Amplitude factor for the random slide jerk. Reset sets it to 1, and each later jerk cycle
    /// picks a random value from 0.5 to 0.8.
    /// </summary>
    float           m_RingJerkScale = 1f;
    /// <summary>
    /// Screen-space centre and radius of the ring, recomputed in every UpdateSubGO and read only by
    /// the debug overlay.
    /// </summary>
    Vector2         m_TouchRingCtr;
    float           m_TouchRingRadius;

    GameObject      m_LeaderboardIconGO;
    GameObject      m_AchievementIconGO;
    
    /// <summary>
    /// Stored as its int under the PlayerPrefs key "audio". The headphone icon cycles musicAndSfx,
    /// then sfxOnly, then muted, then back to musicAndSfx.
    /// </summary>
    enum EAudio
    {
        musicAndSfx,
        sfxOnly,
        muted
    }
    EAudio          m_Audio;
    GUITexture      m_HeadphoneGUI, m_VolumeMuteGUI, m_VolumeOnGUI;
    GUIText         m_SignGUI;
    GUITexture      m_GameServices_IconGUI;
    Color           m_GameServices_IconGUI_InitColor;
    GUIText         m_LastBestScoreGUI;

	GUITexture      m_TitleBkg;
	GUITexture      m_TitleGradient;
	Color           m_TitleGradientColorInit;
	GUIText         m_TimeTitleText, m_TimeTitleBkgText;
	Color           m_TimeTitleBkgTextInitColor;
	GUIText         m_LogoText;
	float           m_LogoFontSizeInit;

    GUITexture      m_GyroGUI, m_TouchScreenGUI;

    float           m_ActiveTime;
    /// <summary>
    /// m_AutoAuthenticate mirrors the "auto-connect" preference. m_AutoAuthenticateDone limits the
    /// automatic authenticate attempt to the first Update, or marks it done in Start under Game
    /// Center.
    /// </summary>
    bool            m_AutoAuthenticate, m_AutoAuthenticateDone;
    /// <summary>
    /// Authenticated state seen on the previous Update, used to detect the false-to-true edge that
    /// triggers ReportAllProgress.
    /// </summary>
    bool            m_bPreviousAuthenticated;
    bool            m_IsDone;
    bool            m_bIntroDone;
    /// <summary>
    /// Time the outro began; 0 means no outro is running, which UpdateSubGO tests with &gt; 0.
    /// </summary>
    float           m_StartOutroTime;
    /// <summary>
    /// Start of the current ring jerk cycle; it can be set in the future to delay the next jerk.
    /// </summary>
    float           m_StartRingJerkTime;
    /// <summary>
    /// Reset and the intro leave this true, so the first jerk cycle is silent. It is cleared only
    /// when a later cycle is scheduled.
    /// </summary>
    bool            m_bRingJerkSoundPlayed;

	void OnGUI()
	{
		// The debug overlay shows only in a debug build while playing and when
		// MyDebug.ms_DebugDisplay is above 0.
		if ( Debug.isDebugBuild
		&&   Application.isPlaying && MyDebug.ms_DebugDisplay > 0 )
		{
			bool b;
			b = GameProgressManager.Instance.Authenticating;
			if ( b )
				GUILayout.Label( "\nAuthenticating...");

			b = GameProgressManager.Instance.Authenticated;
			if ( b )
			{
				string t;
				t	= "\n Authenticated !! IsAuthenticated(): "
					+ GameProgressManager.Instance.Authenticated;
				GUILayout.Label( t );
			}

			InputTouch.Touch touch;
			touch = TouchManager.instance.SearchTouchWithFingerId( 0 );
			if ( null != touch )
			{
				Vector2 p = touch.CpuCenteredRatioPos();
				GUILayout.Label( "\nTouchPos:" + p + " " + m_TouchRingCtr + " R:" + m_TouchRingRadius + "Dist:" );
			}

            GUILayout.Label(" \nTotal score:" + GameProgressManager.Instance.Progress.TotalScore + " Cloud: " + GameProgressManager.Instance.m_FromCloudTotalScore + " Cloud str:" + GameProgressManager.Instance.GetFromCloudProgressString());
            
            GUILayout.Label("\nTotal distance:" + GameProgressManager.Instance.Progress.TotalDistance + " Jump:" + GameProgressManager.Instance.Progress.TotalJump
			                                   + "Speed:" + GameProgressManager.Instance.Progress.TotalSpeed_FixedPoint / GameProgress.mc_SpeedFixedPointScale
                                                   + "Accumulated distance KM:" + GameProgressManager.Instance.Progress.AccumulatedPlayedDistanceKm );


			GUILayout.Label("\nAchievements:" + GameProgressManager.Instance.Progress.Build_Debug());
		
			if ( Ball.instance != null )
			{
				GUILayout.Label( "\nGyro:" + Ball.instance.IsUseGyro()
				                 + " / "+Ball.IsGyroAvailable());
			    
			}
		}
	}

	public static PressStartScreen      instance
	{
		get;
		protected set;
	}
	
	/// <summary>
	/// Music is allowed only in musicAndSfx; sfxOnly and muted both return false.
	/// </summary>
	public bool CanPlayMusic()
	{
		return m_Audio == EAudio.musicAndSfx;
	}

	public void	Awake()
	{
		instance = this;
	}
	
	public void OnDestroy()
	{
		instance = null;
	}

    void Start()
    {
        // Each child path must exist, because every Find result is dereferenced at once.
        m_RingGO = transform.Find("RingMesh").gameObject;
        // The ring is enlarged before its initial scale is stored, so every later scale animation
        // works from the enlarged size.
        m_RingGO.transform.localScale *= 1.5f;
        m_RingInitRot = m_RingGO.transform.localRotation;
        m_RingInitPos = m_RingGO.transform.localPosition;
        m_RingInitSca = m_RingGO.transform.localScale;

		m_TitleBkg		= transform.Find( "TitleGroup/LeftOrange" ).guiTexture;
		m_TitleGradient	= transform.Find( "TitleGroup/LeftOrange/LeftOrangeGrad" ).guiTexture;
		m_TitleGradientColorInit	= m_TitleGradient.color;
		m_TimeTitleText	= transform.Find( "TitleGroup/_GameName1_GUI_Text" ).guiText;
		m_TimeTitleBkgText	= transform.Find( "TitleGroup/_GameName1b_GUI_Text" ).guiText;
		m_TimeTitleBkgTextInitColor	= m_TimeTitleBkgText.color;
		m_LogoText		= transform.Find( "TitleGroup/_GameName0_GUI_Logo" ).guiText;
		m_LogoFontSizeInit	= m_LogoText.fontSize;
		
		Transform icons;
		icons = transform.Find( "IconGroup" );
		Transform gpGroup = icons.Find( "GameServices" );
		m_SignGUI = gpGroup.Find( "SignIn" ).guiText;
		m_GameServices_IconGUI = gpGroup.Find("GameServices_Icon").guiTexture;
		m_GameServices_IconGUI_InitColor = m_GameServices_IconGUI.color;
		m_LeaderboardIconGO = gpGroup.Find("Leaderboards_Icon").gameObject;
		m_AchievementIconGO = gpGroup.Find("Achievements_Icon").gameObject;

		// Under Game Center, the leaderboard and achievement icons take the textures assigned in
		// the inspector.
		if ( GameProgressManager.IsGameCenter() )
		{
		    m_LeaderboardIconGO.guiTexture.texture = m_GCenter_LeaderboardTexture;
		    m_AchievementIconGO.guiTexture.texture = m_GCenter_AchievementTexture;
		}
		
		Transform sfxGroup = icons.Find("SFX");
		m_HeadphoneGUI = sfxGroup.Find("ic_action_headphones").guiTexture;
		m_VolumeMuteGUI = sfxGroup.Find("ic_action_volume_muted").guiTexture;
		m_VolumeOnGUI = sfxGroup.Find("ic_action_volume_on").guiTexture;
		
		Transform gyroGroup = icons.Find("Gyro");
		m_GyroGUI = gyroGroup.Find("ic_action_Gyro").guiTexture;
		m_TouchScreenGUI = gyroGroup.Find("ic_action_touchScreen").guiTexture;
		// Both gyro-state icons start hidden, and Update then shows exactly one of them each frame
		// according to Ball.instance.IsUseGyro().
		m_GyroGUI.gameObject.SetActive( false );
		m_TouchScreenGUI.gameObject.SetActive( false );
		GameObject iconGyroGO = gyroGroup.gameObject;
		
		// Hiding the whole gyro group also disables the gyro toggle, because Update hit-tests it
		// only while this group is active.
		if ( !Ball.IsGyroAvailable() )
		{
			iconGyroGO.SetActive( false );
		}

        m_LastBestScoreGUI = transform.Find( "LastScoreText" ).guiText;

        // The manager instance must exist before Instance is used below and in Update.
        GameProgressManager.CreateInstance();
        m_AutoAuthenticate = 0 != PlayerPrefs.GetInt( "auto-connect", 0 );

		// Game Center has no sign-in toggle. The sign-in text and icon are hidden and their fields
		// nulled, so Update's null checks skip the sign-in logic. Authentication starts at once,
		// and the automatic attempt in Update is marked done.
		if ( GameProgressManager.IsGameCenter() )
		{
			m_SignGUI.enabled = false;
			m_SignGUI = null;
			m_GameServices_IconGUI.enabled = false;
			m_GameServices_IconGUI = null;
            GameProgressManager.Instance.Authenticate();
            m_AutoAuthenticateDone = true;

			// Only the y gap between the gyro group and the leaderboard icon, taken in icon-group
			// space, is kept and scaled to 30%. For example, a y gap of 0.1 shifts both the gyro
			// and SFX groups by -0.03 in y.
			Vector3 offset	= iconGyroGO.transform.localPosition
			                  - ( gpGroup.Find( "Leaderboards_Icon" ).localPosition
			                     + gpGroup.localPosition );
            offset.x = 0f;
            offset.y *= 0.3f;
            offset.z = 0f;
			iconGyroGO.transform.localPosition -= offset;
			sfxGroup.transform.localPosition -= offset;
			icons.localPosition -= Vector3.right*0.02f;
		}




		// Restores the mode saved by the headphone toggle, defaulting to 0 (musicAndSfx), and
		// applies it to MainAudioManager.
		m_Audio = (EAudio) PlayerPrefs.GetInt( "audio", 0 );
		SetupAudio();
		
		// The screen stays hidden until other code activates it, which reruns Reset through
		// OnEnable. Reset and UpdateSubGO run here so the ring starts at its intro pose meanwhile.
		gameObject.SetActive( false );
		Reset();
		UpdateSubGO();
    }

	/// <summary>
	/// Becomes true after a touch-up on the title or in the central circle, and Reset clears it
	/// again.
	/// </summary>
	public bool	IsDone()
	{
		return m_IsDone;
	}

    void OnEnable()
    {
        // Every activation restarts the intro clock and the ring cycle.
        Reset();
        // On the first enable, which runs before Start, the score text has not been looked up yet,
        // so this update is skipped.
        if ( null != m_LastBestScoreGUI )
        {
            m_LastBestScoreGUI.text = "Local best score: <color=#FFFFFFFF><b>" + Ball.FormatRingCounterText( GameProgressManager.Instance.Progress.TotalScore ) + "</b></color>";
        }
        
        RenderSettings.fogEndDistance = 150f;
    }

    private void Reset()
    {
        m_IsDone = false;
        // m_StartOutroTime is set to 0, meaning no outro is running. The jerk cycle begins now,
        // together with the intro.
        m_ActiveTime = Time.time;
        m_StartRingJerkTime = Time.time;
        m_RingJerkScale = 1f;
        m_bIntroDone = false;
        m_StartOutroTime = 0f;
        m_bRingJerkSoundPlayed = true;
    }

    public void RestoreSunFlare()
    {
    }

	void UpdateAudioIcon()
	{
		// The headphones show bright only in musicAndSfx. The muted icon replaces the volume-on
		// icon only in the muted mode.
		switch ( m_Audio )
		{
		case EAudio.musicAndSfx:
			m_HeadphoneGUI.color = MyColorAlpha.white( 0.5f );
			m_VolumeOnGUI.gameObject.SetActive( true );
			m_VolumeMuteGUI.gameObject.SetActive( false );
			break;
		case EAudio.sfxOnly:
			m_HeadphoneGUI.color = m_ColorOff;
			m_VolumeOnGUI.gameObject.SetActive( true );
			m_VolumeMuteGUI.gameObject.SetActive( false );
			break;
		case EAudio.muted:
			m_HeadphoneGUI.color = m_ColorOff;
			m_VolumeOnGUI.gameObject.SetActive( false );
			m_VolumeMuteGUI.gameObject.SetActive( true );
			m_VolumeMuteGUI.color = m_ColorOff;
			break;
		}
	}
    
    void UpdateSubGO()
    {
        // Seconds since activation. During the intro, Update keeps resetting m_ActiveTime while
        // authentication runs, so T restarts from 0.
        float T = Time.time - m_ActiveTime;

        // Idle wobble rolls the ring about forward by cos(0.1T)*sin(0.368T)*16 degrees, never more
        // than 16 degrees either way.
        m_RingGO.transform.localRotation = m_RingInitRot
                                         * Quaternion.AngleAxis( Mathf.Cos(T*0.10f) * Mathf.Sin(T*0.368f) * 16f, Vector3.forward);

        const float RING_INTRO_DURATION = 1.5f;
        Vector3 ringExitDir = m_RingInitRot * Vector3.back;
        {
            float intro_t = Time.time - m_StartRingJerkTime;

            const float radiusDist = 150f;

            // Intensity ramps from 0 to 1 over the first 4 seconds and adds a ±0.3 wave with a
            // period of about 21 s. Brightness swings between 0.7 and 1.3 on the same wave.
            Game.instance.SetSubFlareColorIntensity( false, Mathf.Clamp01((Time.time-m_ActiveTime) / 4f) + Mathf.Cos( Time.time * 0.3f ) * 0.3f  );
            Game.instance.SetSubFlareBrightness ( false, 1f + Mathf.Cos( Time.time * 0.3f ) * 0.3f  );


            
            Vector3 slideJerk = Vector3.zero;
            // From 1.5 s into a cycle, a random offset of up to 0.3 shakes the ring and decays as
            // (1-0.15*(t-1.5))^2.5. For example, at t = 4.5 the factor is 0.55^2.5 ≈ 0.22, and it
            // reaches zero at t ≈ 8.2.
            if ( intro_t >= RING_INTRO_DURATION )
            {
                if ( !m_bRingJerkSoundPlayed )
                {
                    m_bRingJerkSoundPlayed = true;

                    MainAudioManager.instance.PlayIntro( 1f, Random.Range(0.6f, 0.7f) );
                
                }
                
                slideJerk = Mathf.Pow(1f - Mathf.Clamp01((intro_t-RING_INTRO_DURATION) * 0.15f), 2.5f)
                    * Random.onUnitSphere * 0.3f;

                // After 20 s the next cycle is scheduled 5 to 20 s ahead, with a new amplitude and
                // its sound re-armed.
                if ( intro_t > 20f )
                {
                    m_StartRingJerkTime = Time.time + Random.Range( 5f, 20f );
                    m_RingJerkScale = Random.Range( 0.5f, 0.8f );
                    m_bRingJerkSoundPlayed = false;
                }
            }
        
            Vector3 pos = m_RingInitPos;
            Vector3 ringSca = m_RingInitSca;
            // Intro fly-in: the ring starts 225 units along its exit direction and closes linearly
            // to its rest position by T = 1.5. For example, at T = 0.5 it is 150 units away.
            pos     += ringExitDir*radiusDist* (RING_INTRO_DURATION-Mathf.Min(T, RING_INTRO_DURATION));
            
            // During the outro, the scale lerps to zero over 1 s because Lerp clamps t. The ring
            // also moves 1000 units per second along forward and spins by 200*t^1.5 degrees,
            // replacing the wobble.
            if ( m_StartOutroTime > 0f )
            {
                float t = Time.time - m_StartOutroTime;

                ringSca = Vector3.Lerp(ringSca, Vector3.zero, t );

                pos     += Vector3.forward*Mathf.Pow(t, 1f) * 1000f;
                
                m_RingGO.transform.localRotation  = m_RingInitRot
                                                     * Quaternion.AngleAxis(Mathf.Pow(t,1.5f)*200f,
                                                                            Vector3.forward);
            }
            m_RingGO.transform.localPosition = pos + slideJerk*m_RingJerkScale;
            m_RingGO.transform.localScale = ringSca;
        }

        // The intro sound plays once, at T = 1.4 s, just before the fly-in ends. It also sets the
        // jerk-sound flag so the first jerk stays silent.
        if ( !m_bIntroDone && T+0.1f >= RING_INTRO_DURATION )
        {
            m_bIntroDone = true;
            m_bRingJerkSoundPlayed = true;
            MainAudioManager.instance.PlayIntro( 1f, 1f );
        }

        m_RingGO.GetComponent<MeshFilter>().mesh = Ring.GetSawCircleMesh(false);
        
        // Projects two points 10 units from the ring centre along the up-right diagonal. Their
        // midpoint is the ring's screen centre, and twice the half distance between them is kept
        // as the radius.
        Vector3 vRingMeshSca = (Vector3.up+Vector3.right).normalized * 10f;
        Vector2             ringScaMin = MainCamera.instance.camera.WorldToScreenPoint(m_RingGO.transform.position - vRingMeshSca);
        Vector2             ringScaMax = MainCamera.instance.camera.WorldToScreenPoint(m_RingGO.transform.position + vRingMeshSca);
        
        m_TouchRingCtr      = (ringScaMin + ringScaMax)*0.5f;
        m_TouchRingRadius   = Vector2.Distance(ringScaMin, m_TouchRingCtr)*2f;


        Color c;

		
		c = m_TitleGradientColorInit;
        // The title gradient and background-text alpha pulse as sin²(T), swinging between zero and
        // their initial alpha with a period of π seconds.
        float gradTimeRatio       = Mathf.Abs(Mathf.Pow(Mathf.Sin( T*1f ),2));
		c.a *= gradTimeRatio;
		m_TitleGradient.color = c;

		c = m_TimeTitleBkgTextInitColor;
		c.a *= gradTimeRatio;
		m_TimeTitleBkgText.color = c;
    }


	
	void DrawPleaseWait()
	{
	}

	void SetupAudio()
	{
		// Only muted changes more than the mute flag: it also stops the music. musicAndSfx and
		// sfxOnly act alike here and differ only through CanPlayMusic.
		switch ( m_Audio )
		{
		case EAudio.musicAndSfx:
			MainAudioManager.instance.MuteAllVoices( false );
			break;
		case EAudio.sfxOnly:
			MainAudioManager.instance.MuteAllVoices( false );
			break;
		case EAudio.muted:
			MainAudioManager.instance.MuteAllVoices( true );
			MainAudioManager.instance.StopMusic();
			break;
		}
	}
	
	void Update()
	{
        Vector3 vNewFlareEulerAngles = Vector3.zero;

        // The flare is held at Euler angles (8, 180, 0) every frame while this screen runs.
        vNewFlareEulerAngles.x = 8f;
        vNewFlareEulerAngles.y = 180f;

		Game.instance.SetFlareEulerAngles( vNewFlareEulerAngles );
		
		UpdateAudioIcon();

		m_GyroGUI.gameObject.SetActive( Ball.instance.IsUseGyro() );
		m_TouchScreenGUI.gameObject.SetActive( !Ball.instance.IsUseGyro() );

		// On the first Update, if the preference asks for auto-connect, authentication starts and
		// the rest of this frame is skipped.
		if ( !m_AutoAuthenticateDone )
		{
			m_AutoAuthenticateDone = true;
			if ( m_AutoAuthenticate )
			{
				GameProgressManager.Instance.Authenticate();
				return;
			}
		}
		
		bool bAuthenticating = GameProgressManager.Instance.Authenticating;
		bool authenticated = GameProgressManager.Instance.Authenticated;

        // Under Game Center, the social icons are visible only while the player is authenticated.
        if ( GameProgressManager.IsGameCenter() )
		{
            m_LeaderboardIconGO.SetActive( authenticated );
            m_AchievementIconGO.SetActive( authenticated );
		}
		else
		{
			if ( null != m_SignGUI )
			{
				string gsText; Color colorGS; Color IconColorGS; bool bShowSocialIcons;
				if ( authenticated )
				{
					gsText      = "Sign Out";
					colorGS     = m_ColorOff;
					IconColorGS = m_ColorOff;
					bShowSocialIcons = true;
				}
				else
				{
					gsText      = "Sign In";
					colorGS     = Color.white;
					colorGS.a   = 1f;
					IconColorGS     = colorGS;
					IconColorGS.a   = m_GameServices_IconGUI_InitColor.a;
					bShowSocialIcons = false;
				}
				m_SignGUI.text = gsText;
				m_SignGUI.color = colorGS;
				m_GameServices_IconGUI.color    = IconColorGS;
				
				m_LeaderboardIconGO.SetActive( bShowSocialIcons );
				m_AchievementIconGO.SetActive( bShowSocialIcons );
			}
			
			// While authenticating, the ring animation and all input are skipped. Before the intro
			// finishes, the intro clock is pushed to now so the intro waits for authentication to
			// end.
			if ( bAuthenticating )
			{
				if ( !m_bIntroDone )
				{
					m_ActiveTime = Time.time;
				}
				
				DrawPleaseWait();
				return;
			}
			else
			{
				// Once authentication settles, the auto-connect preference follows the result. A
				// sign-in enables it for the next launch, and a sign-out or failure disables it.
				if ( !bAuthenticating
				&&   m_AutoAuthenticate != authenticated )
				{
					m_AutoAuthenticate = authenticated;
				    
				    PlayerPrefs.SetInt( "auto-connect", System.Convert.ToInt32( m_AutoAuthenticate ) );
				    
				    PlayerPrefs.Save();
				}
			}
		}

        // All progress is reported once, on the frame authentication becomes true.
        if ( authenticated && !m_bPreviousAuthenticated )
        {
            GameProgressManager.Instance.ReportAllProgress();

        }

        m_bPreviousAuthenticated = authenticated;

		
		// While the exit screen is shown, the ring animation and input handling stop.
		if ( ExitScreen.IsEnable() )
		{
			return;
		}

        UpdateSubGO();

		bool bConsumedEventAlready = false;
		
		bool bRequestingAuthentification = false;
		bool bRequestingSignOut = false;
		
        // Only finger 0 is read, and only on the frame it lifts; on any frame where it is still
        // down, Update ends here. With no touch, the input blocks below are skipped.
        InputTouch.Touch touch = TouchManager.instance.SearchTouchWithFingerId( 0 );
		if ( null != touch )
		{
			if ( !touch.IsTouchUp() )
			{
				return;
			}
		
			
			// The social icons respond only when the player is authenticated and the icon is
			// active.
			if ( authenticated )
			{
				if ( null != m_LeaderboardIconGO
				&&   m_LeaderboardIconGO.activeSelf
				&&   m_LeaderboardIconGO.guiTexture.HitTest( touch.position ) )
				{
					MainAudioManager.instance.PlayBeep1();
					Social.ShowLeaderboardUI();
					bConsumedEventAlready = true;
					return;
				}
				
				
				if ( null != m_AchievementIconGO
				&&   m_AchievementIconGO.activeSelf
                &&   m_AchievementIconGO.guiTexture.HitTest( touch.position ) )
				{
					MainAudioManager.instance.PlayBeep1();
					Social.ShowAchievementsUI();
					bConsumedEventAlready = true;
					return;
				}
			}

			// The game-services icon toggles the state: it authenticates when signed out and signs
			// out when signed in. Either way it ends the frame.
			if ( !GameProgressManager.IsGameCenter()
			&& ( !bConsumedEventAlready && null != m_SignGUI )
			&&   ( m_GameServices_IconGUI.HitTest( touch.position ) ) )
			{
				bRequestingAuthentification = !authenticated;
				bRequestingSignOut = authenticated;
				
				if ( bRequestingAuthentification )
				{
					MainAudioManager.instance.PlayBeep1();
	                    
					GameProgressManager.Instance.Authenticate();
				}
			
				if ( bRequestingSignOut )
				{
					MainAudioManager.instance.PlayBeep0();
					
					GameProgressManager.Instance.SignOut();
				}
				
				bConsumedEventAlready = true;
				return;
			}
        }
		
		// The headphone touch cycles the audio mode and saves it. A beep plays after SetupAudio so
		// it can be heard, and the switch into muted plays none.
		if ( touch != null
		&& ( m_HeadphoneGUI.HitTest( touch.position ) ) )
		{
			switch ( m_Audio )
			{
			case EAudio.musicAndSfx:
				m_Audio = EAudio.sfxOnly;
				SetupAudio();
				MainAudioManager.instance.PlayBeep0();
				break;
			case EAudio.sfxOnly:
				m_Audio = EAudio.muted;
				SetupAudio();
				break;
			case EAudio.muted:
				m_Audio = EAudio.musicAndSfx;
				SetupAudio();
                MainAudioManager.instance.PlayBeep1();
				break;
			}
			PlayerPrefs.SetInt( "audio", (int) m_Audio );
			
			bConsumedEventAlready = true;
		}
		
		// Kept to detect the done flag turning on during this touch.
		bool previousIsDone = m_IsDone;
		
		if ( null != touch )
		{
			// The gyro toggle is hit-tested only while the gyro icon group is shown (a gyro is
			// available). The touch icon covers the other state, assuming both share the same spot.
			if ( m_GyroGUI.transform.parent.gameObject.activeSelf
			&& ( m_GyroGUI.HitTest( touch.position )
			  || m_TouchScreenGUI.HitTest( touch.position ) ) )
			{
				Ball.instance.EnableGyro( !Ball.instance.IsUseGyro() );
			    
				MainAudioManager.instance.PlayBeep1();
			
				bConsumedEventAlready = true;
			}
			else
			if ( m_TitleBkg.HitTest( touch.position )
			||   m_LogoText.HitTest( touch.position )
			||   m_TimeTitleText.HitTest( touch.position ) )
			{
				m_IsDone = true;
				bConsumedEventAlready = true;
			}
			
			// Any other unconsumed touch-up whose CpuCenteredPos lies within 40% of the smaller
			// screen side also starts. For example, on a 1920x1080 screen the radius is 432
			// pixels.
			if ( !bConsumedEventAlready )
			{
				float touchRadius = Mathf.Min( Screen.width, Screen.height ) * 0.4f;
				
				bool bEnterTouch = (touch.CpuCenteredPos().magnitude <= touchRadius);
				if ( bEnterTouch )
				{
					m_IsDone = true;
					bConsumedEventAlready = true;
				}
			}
		}
		
		
		// Done only changes from false to true here, so this runs once per activation. It starts
		// the outro and plays the enter-ring sound 2 units ahead of the camera.
		if ( previousIsDone != m_IsDone )
		{
			m_StartOutroTime = Time.time;
			MainAudioManager.instance.PlayEnterRing( MainCamera.instance.transform.position + Vector3.forward*2f );
		}
	}
}
