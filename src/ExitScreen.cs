/*
 * Shows an exit confirmation when Escape is pressed, freezing Time.timeScale, hiding the game HUD
 * and pausing game audio, then either quits or restores everything. The static instance is set in
 * Awake and read by IsEnable, which MainCamera.LateUpdate polls to hold the camera still while the
 * menu is open. While open, a second Escape or a touch-up on the cancel button closes the menu,
 * and the accept button signs out of progress tracking before quitting.
 */
using UnityEngine;

public class ExitScreen : MonoBehaviour
{
    public static ExitScreen instance { get; protected set; }

    /// <summary>
    /// Reads instance without a null check, so callers must run while an ExitScreen exists.
    /// </summary>
    public static bool IsEnable()
    {
        return instance.m_bExitMenu;
    }

	public void Awake()
	{
		instance = this;
        Main.ScaleAllGUITexts();
	} 
	
	public void OnDestroy()
	{
		instance = null;
	}
	
	void Start()
	{
		m_GroupGO = transform.Find( "Group" ).gameObject;
		m_GroupGO.SetActive( false );
	}
	
	void Update()
	{
		// The menu cannot open while the game-over screen is showing.
		if ( !m_bExitMenu && GameOverScreen.instance.gameObject.activeSelf )
			return;

		
		if ( !m_bExitMenu && Input.GetKeyDown( KeyCode.Escape ) && !MainCamera.instance.m_Fade.IsFading() )
		{
			MainAudioManager.instance.PlayBeep1();
			
			m_bExitMenu = true;
			m_GroupGO.SetActive( true );
			Time.timeScale = 0f;
			m_bExitSelected = false;

            if ( Game.instance != null && Game.instance.IsGamePlayRunning() )
            {
                MainAudioManager.instance.StopGameSounds();
                MainAudioManager.instance.PauseMusic();
            }
            
            // The HUD's visibility is saved before hiding it, so closing restores it as it was
            // rather than always showing it.
            m_bHudWasActive = Game.instance != null && Game.instance.GetHUD().activeSelf;
            if (m_bHudWasActive)
                Game.instance.GetHUD().SetActive(false);
		}
		else if ( m_bExitMenu )
		{
			if ( Input.GetKeyDown( KeyCode.Escape ) )
			{
				m_bExitMenu = false;
			}
			else
			{
			
				InputTouch.Touch t = TouchManager.instance.SearchTouchWithFingerId(0);
			
				if ( t != null && t.IsTouchUp() )
				{
					if ( m_GroupGO.transform.Find( "ic_action_acceptBkg" ).guiTexture.HitTest( t.position ) )
					{
						MainAudioManager.instance.PlayBeep1();
						
			            m_bExitSelected = true;
						m_bExitMenu = false;
						
						if (GameProgressManager.Instance != null)
						{
							GameProgressManager.Instance.SignOut();
						}
						
                        Application.Quit();
						
						return;
					}
					else if ( m_GroupGO.transform.Find( "ic_action_cancelBkg" ).guiTexture.HitTest( t.position ) )
					{
			            m_bExitSelected = false;
						m_bExitMenu = false;
					}
				}
			}
			
			
			// Both Escape and cancel close the menu through this block; the accept branch returns
			// early and never reaches it.
			if ( !m_bExitMenu )
			{
				MainAudioManager.instance.PlayBeep0();
				
				m_GroupGO.SetActive( false );
				Time.timeScale = 1f;
			    if ( Game.instance != null )
			        Game.instance.GetHUD().SetActive(m_bHudWasActive);

                if ( Game.instance != null && Game.instance.IsGamePlayRunning() )
                {
                    MainAudioManager.instance.ResumGameSounds();
                    MainAudioManager.instance.ResumeMusic();
                }
			}
		}
	}
	
	bool m_bExitMenu;
	bool m_bExitSelected;
	
	GameObject m_GroupGO;
    bool m_bHudWasActive;
}
