/*
 * Drives the player ball: FixedUpdate turns touch or gyro input into steering, braking and drag on
 * the rigidbody, and collision callbacks apply road, fan and jump effects. Update turns the
 * timestamps those callbacks leave into on-ground and in-air state, counts distance and rings,
 * runs the countdown and in-air limits that end the run, and paints the HUD, shadow and ball
 * material. m_StartCollideTime is the main shared state: every collision stamps it, and Update and
 * FixedUpdate read it. Start caches the scene and HUD objects and must run before Reset, which
 * every later run start calls again.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

public class Ball : MonoBehaviour 
{
    /// <summary>
    /// Singleton handle, set in Awake and cleared in OnDestroy, through which other game code
    /// reaches the ball.
    /// </summary>
    public static Ball instance { get; protected set; }
    /// <summary>
    /// Reference drag for the drag factor built in Start: m_RigidBodyDragInitRefCoef = 1 + (drag -
    /// 0.05), so an inspector drag equal to this value gives a factor of 1.
    /// </summary>
    const float mc_GamePlayRefDrag = 0.05f; // From inspector
    /// <summary>
    /// Drag used while airborne and not braking; on the ground the inspector drag is restored
    /// instead.
    /// </summary>
    const float mc_AirDrag = 0.05f;
    /// <summary>
    /// Vertical offset of the shadow object from the ball, applied every Update.
    /// </summary>
    const float mc_ShadowY = -0.5f;
    /// <summary>
    /// Seconds of play time granted at the start of a run; Reset copies it into m_AccumulateTime.
    /// </summary>
    const float mc_StartAccumlateTime = 20f;
    /// <summary>
    /// Seconds added to the countdown per ring in AddScoreRing.
    /// </summary>
    const float mc_BaseAddTime = 5f;
    /// <summary>
    /// Reference speed used to normalise speeds into 0..1 factors for camera oscillation, impacts,
    /// auto-braking and motor effects; also the top-speed threshold for the orange-line
    /// instruction.
    /// </summary>
    public const float mc_RefSpeed = 70f;
    public const float mc_RigidBodyMass = 1f;
    /// <summary>
    /// Upper bound on the steering multiplier m_AccDX, which is clamped to 0..2 each input pass.
    /// </summary>
    const float mc_maxAcc = 2f;
    /// <summary>
    /// Impulse added along the velocity for each ring crossed in one Update.
    /// </summary>
    const float mc_EnterRingBoost = 1.5f;
    /// <summary>
    /// Base impulse factor for the centre-strip speed boost in HandleSectionCollision.
    /// </summary>
    const float mc_OnCenterBoost = 0.2f;
    /// <summary>
    /// The centre boost applies only while speed is below this value.
    /// </summary>
    const float mc_MaxSpeedCenterBoost = 100f;
    /// <summary>
    /// Seconds since the last contact or ring entry after which the ball fades toward game over;
    /// CanCameraFollow also stops here.
    /// </summary>
    public const float mc_InAirMaxTime = 7f;
    /// <summary>
    /// Grace period, after running out of time or exceeding the in-air limit, before GameOver is
    /// called; the ball alpha fades across it.
    /// </summary>
    const float mc_GameOverExtraTime = 1.25f;
    /// <summary>
    /// Remaining seconds below which the warning sound plays and the timer blinks.
    /// </summary>
    const float mc_OutOfTimeStartTime = 5f;
    /// <summary>
    /// In-air seconds after which the restart button starts to fade in, reaching full alpha one
    /// second later.
    /// </summary>
    const float mc_TriggerDisplayRestartTime = 2.8f;
    /// <summary>
    /// Lowest alpha factor used when fading the ball and the restart button.
    /// </summary>
    const float mc_DisappearColorCoef = 0.1f;
    /// <summary>
    /// Steering held this long in one direction is kept while braking; HasNeverUsedBrake uses the
    /// same threshold on m_Stats.m_BrakeTime.
    /// </summary>
    const float mc_TimeBrakeKeepDX = 0.05f;
    /// <summary>
    /// Seconds the instruction panel stays fully shown before its one-second fade.
    /// </summary>
    const float mc_InstructionTime = 3f;
    /// <summary>
    /// Ticks per second at which the displayed time catches up after a ring, one second per tick.
    /// </summary>
    const float mc_IncDisplayedTimeFreq = 8f;

    /// <summary>
    /// Shadow scale targeted while braking on the ground or after a hard bounce.
    /// </summary>
    public float m_ShadowBrakeScale = 2;
    
	/// <summary>
	/// Maps seconds since the last contact to a motor pitch factor in Update.
	/// </summary>
	public AnimationCurve m_MotorPitchCoefInAir;

    /// <summary>
    /// Colour the ball blends toward as the in-air warning starts; m_OnCenterColor and m_BrakeColor
    /// are blended on top of it.
    /// </summary>
    public Color m_GameOverColor = Color.white;
    public Color m_OnCenterColor = new Color(1, 0.5f, 0);
    public Color m_BrakeColor = Color.white;
   
    /// <summary>
    /// Specular colour at night; blended from the day value by the cube of the road's night factor.
    /// </summary>
    public Color m_NightSpecularColor;
    Color m_DaySpecularColor;
    int m_SpecularPropertyID;

    GameObject m_RendererGO;
    Vector3 m_RendererInitPosition;
    Vector3 m_RendererInitScale;

    GameObject m_ShadowGO;
    GameObject m_HightlightGO;
    Quaternion m_ShadowInitRot;
    Color m_ShadowInitColor;
    Color m_HightlightInitColor;
    float m_ShadowDestIntensity;
    float m_ShadowIntensity;
    Vector3 m_ShadowInitScale;
    Vector3 m_ShadowScale;

    /// <summary>
    /// 0..1 weight of the brake colour, eased toward its target every Update.
    /// </summary>
    float m_BrakeColorCoef;

     /// <summary>
     /// Normalised velocity from the latest Update; Reset sets it to forward.
     /// </summary>
     Vector3 m_Dir;
     Vector3 m_Up;

    /// <summary>
    /// Inspector drag of the rigidbody, restored while grounded and not braking.
    /// </summary>
    float m_RigidbodyDragInit;
    /// <summary>
    /// Drag-based factor: 1 at drag 0.05, 1.25 at drag 0.3; scales the centre boost and divides the
    /// grounded brake easing.
    /// </summary>
    float m_RigidBodyDragInitRefCoef;

    float m_ScaleAmpli;

    /// <summary>
    /// Extra shadow growth from bounces; bounces add to it and Update decays it by 0.9 per rTime
    /// step.
    /// </summary>
    float m_ShadowScaleAdd;

    GUITexture m_FadeGamePlayGUI;
    Material m_Material;
    Color m_InitColor;

    GameObject m_V2;
    GUIText m_FinalScoreText;
    float m_FinalScoreTextFontSizeInit;
    GUIText m_SpeedText;
    GUIText m_RingCountText;
    Color m_RingCountTextInitColor;
    GUIText m_RingCountLabelText;
    GUIText m_RingPtText;
    GUIText m_TimeText;
    GUIText m_BallTimeText;
    Color m_BallTimeTextColorInit;
    GUIText m_GOText;
    GUITexture m_RestartGUIText;
    Color m_RestartColorInit;
    GUITexture m_HUDUnderLineGUI0;
    GUITexture m_HUDUnderLineGUI1;
    Color m_HUDUnderLineColorInit;
    Vector3 m_HUDUnderLineInitPos0;
    Vector3 m_HUDUnderLineInitPos1;
    Vector3 m_HUDUnderLineInitSca0;
    Vector3 m_HUDUnderLineInitSca1;
    float m_HUDUnderLinerAnimStartTime;
    GameObject m_HUDInstructionGroupTextGO;
    Vector3 m_HUDInstructionGroupTextGOPosInit;
    GUIText m_HUDInstructionTouchText;
    GUIText m_HUDInstructionGyroText;
    string m_HUDInstructionTouchInitText;
    GUITexture m_HUDInstructionBkg;
    Color m_HUDInstructionTextInitColor;
    Color m_HUDInstructionBkgInitColor;

    GameObject m_HUDTipGroupGO;
    GUIText m_HUDTipTouchText;
    GUITexture m_HUDTipBkg;

    GameObject m_HUDInstructionTouchIconsGO;
    GUITexture m_HUDInstructionPlayRight;
    GUITexture m_HUDInstructionPlayLeft;
    Color m_HUDInstructionPlayLeftInitColor;
    float m_HUDInstructionPlayLeftStartTime;
    GUITexture m_HUDInstructionTouchRoundLeft;
    GUITexture m_HUDInstructionTouchRoundRight;
    Color m_HUDInstructionTouchRoundInitColor;

    GameObject m_TouchLeftDebug;
    GameObject m_TouchRightDebug;

    /// <summary>
    /// Seconds left on the countdown; float.MaxValue marks that the next UpdateTimeText must
    /// restart the countdown from the current time.
    /// </summary>
    float m_TimeLeft;
    float m_StartTimeLeft;
    /// <summary>
    /// Total seconds granted this run: the start amount plus five per ring.
    /// </summary>
    float m_AccumulateTime;
    float m_CoefAirToGameOver;
    float m_StartTime;
    /// <summary>
    /// True when a collision happened within the last 0.3 s; Update computes it and FixedUpdate
    /// uses it to pick drag and braking.
    /// </summary>
    bool m_bOnGround;
    Stats m_Stats;
    bool m_bGyro;
    bool m_bNeedInitialRotation;
    Quaternion m_InverseInitialRotation;
    Quaternion m_GyroDeltaRotation;
    Vector3 m_GyroDir;
    Vector3 m_DebugJumpCollision;
    Vector3 m_InitPos;
    Vector3 m_InitSca;
    int m_LastRingCount;
    float m_RingCountChangeStartTime;
    string m_UpdateTimeTextTagStart;
    string m_UpdateTimeTextTagEnd;
    StringBuilder m_UpdateTimeStringBuilder;
    /// <summary>
    /// Time shown on the HUD, lagging behind m_AccumulateTime after a ring and raised by one per
    /// tick until it catches up.
    /// </summary>
    float m_DisplayedAccumulateTime;
    int m_IncDisplayedAccumulateTimeLastIntTime;
    /// <summary>
    /// Number of consecutive catch-up ticks, used to raise the tick sound's offsets; cleared once
    /// caught up.
    /// </summary>
    int m_ContinousIncDisplayedAccumulateTime;
    /// <summary>
    /// Time of the most recent collision of any kind; both collision callbacks stamp it every
    /// physics step while touching.
    /// </summary>
    float m_StartCollideTime;
    Vector3 m_CollideSectionNormal;
    float m_StartOnCenterTime;
    /// <summary>
    /// Absolute texture U under the first section contact: above 0.9 counts as the edge strip and
    /// 0.12 or below as the centre strip.
    /// </summary>
    float m_OnRoadTextureU;
    float m_BounceDebug;
    Vector3 m_BounceNormalDebug;
    Vector3 m_BounceVelocityDebug;
    bool m_bFirstFixedUpdateDone;
    /// <summary>
    /// Frame count of the last input pass, so input bookkeeping runs at most once per rendered
    /// frame even with several physics steps.
    /// </summary>
    int m_LastFixedUpdateFrameCount;
    bool m_bMoveTouch;
    /// <summary>
    /// Steering value from the last input pass; repeated on extra physics steps within one frame.
    /// </summary>
    float m_LastDX;
    /// <summary>
    /// Seconds the same steering sign has been held, advanced in fixedDeltaTime steps.
    /// </summary>
    float m_TimeSameDX;
    float m_AccDX;
    Vector3 m_LastPos;
    bool m_bIsBraking;
    float m_BrakeStartTime;
    /// <summary>
    /// Fraction of velocity removed each physics step by automatic braking in long held turns.
    /// </summary>
    float m_AutoBrakeCoef;
    float m_AddScoreRingStartTime;
    bool m_NeedJumpInstruction;
    bool m_NeedOrangeLineInstruction;
    bool m_NeedBrakeTip;
    float m_BlinkAmpli;
    /// <summary>
    /// Seconds since the later of the last contact and the last ring entry, set in Update and read
    /// by CanCameraFollow.
    /// </summary>
    float m_LastdTimeInAir;
    float m_StartEnterRingTime;
    /// <summary>
    /// -1 until the restart button is pressed; a positive value shows the final score and drives
    /// its growth.
    /// </summary>
    float m_LastRestartTime;
    int m_UpdateCount;
    bool m_bFirstUpdateDone;

    /// <summary>
    /// Ratio of current mass to 1; impulses multiplied by it give the same velocity change at any
    /// mass, e.g. mass 2 doubles an impulse of 20 to 40.
    /// </summary>
    public float GetRigidBodyMassCoef()
    {
        return rigidbody.mass / mc_RigidBodyMass;
    }

    public Vector3 GetDir()
    {
        return m_Dir;
    }

    public Vector3 GetUp()
    {
        return m_Up;
    }
    public float GetRigidBodyDragInitRefCoef()
    {   
        return m_RigidBodyDragInitRefCoef;
    }
    public float GetCoefAirToGameOver()
    {   
        return m_CoefAirToGameOver;
    }
    public float GetStartTime()
    {
        return m_StartTime;
    }
    public bool IsOnGround()
    {
        return m_bOnGround;
    }
    public Stats GetStats()
    {
        return m_Stats;
    }
    /// <summary>
    /// False once the ball has been in the air for the full limit or the countdown has gone
    /// negative.
    /// </summary>
    public bool CanCameraFollow()
    {
        if (m_LastdTimeInAir >= mc_InAirMaxTime)
        {
            return false;
        }
        return m_TimeLeft >= 0;
    }

    public bool IsUseGyro()
    {
        return m_bGyro;
    }

    public static bool IsGyroAvailable()
    {
        bool bUseGyro = false;

        return bUseGyro;
    }

    public void InitGyro()
    {
        Input.gyro.enabled = false;
    }

    /// <summary>
    /// m_bGyro becomes b only when the availability check passes and a gyro object exists;
    /// otherwise it stays false, and the result is stored as 0 or 1 under the "gyro" preference.
    /// </summary>
    public void EnableGyro(bool b)
    {
        m_bGyro = false;

        if (!IsGyroAvailable())
        {
            Input.gyro.enabled = false;
        }
        else if (Input.gyro != null)
        {
            m_bGyro = b;
            Input.gyro.enabled = b;
        }

        PlayerPrefs.SetInt("gyro", Convert.ToInt32(m_bGyro));
    }

    public void InitGyroStatus()
    {
        EnableGyro(false);
    }

    /// <summary>
    /// Debug overlay drawn only in debug builds when the debug display level is above zero.
    /// </summary>
    void OnGUI()
    {
        if (Debug.isDebugBuild && MyDebug.ms_DebugDisplay > 0)
        {
            GUILayout.Label("\n\n\n\n Ball col time:" + m_StartCollideTime + " " + Time.time + " MoveTouch:" +m_bMoveTouch+ "Acc:"+m_AccDX+"OnGround:"+ m_bOnGround + " Pos:" + transform.position + " Speed:" + rigidbody.velocity.magnitude + " AutoBrakeCoef: " + m_AutoBrakeCoef + "\nCollide N:" + m_CollideSectionNormal);
            GUILayout.Label("<size=30>" + m_TimeSameDX.ToString("0.00") + " LastDX: " + m_LastDX + "TotTime:" + m_Stats.m_TotTime +"</size> JumpColision:" +m_DebugJumpCollision+ "GameOverCoef:"+m_CoefAirToGameOver);
            if(m_Stats != null)
            {
                GUILayout.Label("MileCount:" + m_Stats.m_RingCountMileStone.Count);

            }
            if (m_bGyro)
            {
                Quaternion rot = m_GyroDeltaRotation;
                Vector3 dir = m_GyroDir;
                GUILayout.Label("Gyro:" + Input.gyro.attitude + "Init: " + m_InverseInitialRotation + " delta:" + rot.x.ToString("0.0000") + " " + rot.y.ToString("0.0000") + " " + rot.z.ToString("0.0000") + " " + rot.w.ToString("0.0000"));
                GUILayout.Label("dir:" + dir);
            }

            GUILayout.Label("Bounce:" + m_BounceDebug + " N:" + m_BounceNormalDebug + " V:" + m_BounceVelocityDebug);
        }
    }

    /// <summary>
    /// Stores the start position and scale that Reset restores on every run.
    /// </summary>
    public void Awake()
    {
        instance = this;
        m_InitPos = transform.position;
        m_InitSca = transform.localScale;

        InitGyro();
    }

    public void OnDestroy()
    {
        instance = null;
    }

	// Use this for initialization
	void Start ()
    {
        // Cached before any braking changes the rigidbody drag, so later steps can return to it.
        m_RigidbodyDragInit = rigidbody.drag;
        // Example: an inspector drag of 0.3 gives 1 + 0.25 = 1.25.
        m_RigidBodyDragInitRefCoef = 1 + (m_RigidbodyDragInit - mc_GamePlayRefDrag);

        m_RendererGO = transform.FindChild("Renderer").transform.gameObject; // hard link

        m_RendererInitPosition = m_RendererGO.transform.localPosition;
        m_RendererInitScale = m_RendererGO.transform.localScale;

        m_ShadowGO = GameObject.Find("/Root/BallShadow").transform.gameObject;
        m_ShadowInitRot = m_ShadowGO.transform.localRotation;
        m_ShadowInitColor = m_ShadowGO.renderer.material.color;
        m_HightlightGO = m_ShadowGO.transform.Find("BallHilight").gameObject;
        m_HightlightGO.renderer.material = m_HightlightGO.renderer.material;
        m_HightlightInitColor = m_HightlightGO.renderer.material.color;
        m_ShadowScale = m_ShadowInitScale = m_ShadowGO.transform.localScale;

        m_FadeGamePlayGUI = GameObject.Find("/FadeGamePlay").guiTexture;

        // The fade texture covers the screen plus 16 pixels on each side, centred on the inset
        // origin; on a 1920-wide screen x is -976 and width 1952 (integer division).
        Rect rect = new Rect(
            -(Screen.width + 32) / 2,
            -(Screen.height + 32) / 2,
        Screen.width + 32,
        Screen.height + 32);
        m_FadeGamePlayGUI.pixelInset = rect;
        m_FadeGamePlayGUI.gameObject.SetActive(false);

        Transform hud = GameObject.Find("/Root/HUD").transform;
        GameObject go = GameObject.Find("/Root/HUD/GO");
        // The GO text is optional; the rest of Start expects its HUD objects to exist.
        if (null != go)
        {
            m_GOText = go.guiText;
        }

        m_RestartGUIText = hud.Find("ic_action_replay").guiTexture;
        m_RestartColorInit = m_RestartGUIText.color;
        
        // Hud Instructions
        m_HUDTipGroupGO = hud.Find("InstructionTipGroup").gameObject;
        m_HUDTipTouchText = m_HUDTipGroupGO.transform.Find("InstructionTouch").guiText;
        m_HUDTipBkg = m_HUDTipGroupGO.transform.Find("InstructionBkg").guiTexture;

        m_HUDInstructionGroupTextGO = hud.Find("InstructionGroupText").gameObject;
        m_HUDInstructionGroupTextGOPosInit = m_HUDInstructionGroupTextGO.transform.localPosition;

        m_HUDInstructionGyroText = m_HUDInstructionGroupTextGO.transform.Find("InstructionGyro").guiText;
        m_HUDInstructionTouchText = m_HUDInstructionGroupTextGO.transform.Find("InstructionTouch").guiText;
        m_HUDInstructionTouchInitText = m_HUDInstructionTouchText.text;
        m_HUDInstructionTextInitColor = m_HUDInstructionTouchText.color;
        m_HUDInstructionBkg = m_HUDInstructionGroupTextGO.transform.Find("InstructionBkg").guiTexture;
        m_HUDInstructionBkgInitColor = m_HUDInstructionBkg.color;

        m_HUDInstructionTouchIconsGO = hud.Find("InstructionTouchIcons").gameObject;
        m_HUDInstructionPlayLeft = m_HUDInstructionTouchIconsGO.transform.Find("ic_action_playLeft").guiTexture;
        m_HUDInstructionPlayRight = m_HUDInstructionTouchIconsGO.transform.Find("ic_action_playRight").guiTexture;
        m_HUDInstructionPlayLeftInitColor = m_HUDInstructionPlayLeft.color;

        m_HUDInstructionTouchRoundLeft = m_HUDInstructionTouchIconsGO.transform.Find("ic_action_RoundLeft").guiTexture;
        m_HUDInstructionTouchRoundRight = m_HUDInstructionTouchIconsGO.transform.Find("ic_action_RoundRight").guiTexture;
        m_HUDInstructionTouchRoundInitColor = m_HUDInstructionTouchRoundLeft.color;

        // Reading material gives this renderer its own instance, so the colour and specular
        // changes in Update affect only this ball.
        m_Material = m_RendererGO.GetComponent<MeshRenderer>().material;
        m_InitColor = m_Material.color;

        m_SpecularPropertyID = Shader.PropertyToID("_SpecColor");
        m_DaySpecularColor = m_Material.GetColor(m_SpecularPropertyID);

        m_FinalScoreText = hud.Find("FinalScore").guiText;
        m_FinalScoreTextFontSizeInit = m_FinalScoreText.fontSize;

        m_V2 = hud.Find("V2").gameObject;
        // The speed text is optional; UpdateSpeedText does nothing without it.
        if(null != hud.Find("V2/Speed"))
        {
            m_SpeedText = hud.Find("V2/Speed").guiText;
        }
        
        m_RingCountText = hud.Find("V2/RingCounter").guiText;
        m_RingCountTextInitColor = m_RingCountText.color;

        m_RingCountLabelText = hud.Find("V2/RingCountLabel").guiText;
        m_RingPtText = hud.Find("RingPt").guiText;

        m_HUDUnderLineGUI0 = hud.Find("V2/UnderLineL").guiTexture;
        m_HUDUnderLineGUI1 = hud.Find("V2/UnderLineR").guiTexture;

        m_HUDUnderLineInitPos0 = m_HUDUnderLineGUI0.transform.localPosition;
        m_HUDUnderLineInitPos1 = m_HUDUnderLineGUI1.transform.localPosition;

        m_HUDUnderLineInitSca0 = m_HUDUnderLineGUI0.transform.localScale;
        m_HUDUnderLineInitSca1 = m_HUDUnderLineGUI1.transform.localScale;

        m_HUDUnderLineColorInit = m_HUDUnderLineGUI0.color;

        m_TouchLeftDebug = hud.Find("TouchLeftDebug").gameObject;
        m_TouchRightDebug = hud.Find("TouchRightDebug").gameObject;

        m_BallTimeText = hud.Find("V2/BallTime").guiText;
        m_BallTimeTextColorInit = m_BallTimeText.color;

        // Order matters: Reset calls UpdateTimeText, which needs the tag strings and builder from
        // InitTimeText, and it also uses every HUD reference cached above.
        InitTimeText();
        InitGyroStatus();
        Reset();

       
    }

    /// <summary>
    /// Clears only the in-air game-over factor, leaving the rest of the run state untouched.
    /// </summary>
    public void ResetBeforeRoad()
    {
        m_CoefAirToGameOver = 0;
    }

    /// <summary>
    /// Starts a run: new stats, ball back at its start pose with a forward impulse, countdown
    /// restarted, and the instruction or brake-tip panel chosen and shown.
    /// </summary>
    public void Reset()
    {
        m_Stats = new Stats();

        m_FadeGamePlayGUI.gameObject.SetActive(false);
        m_bFirstUpdateDone = false;
        m_bFirstFixedUpdateDone = false;
        m_UpdateCount = 0;

        m_CoefAirToGameOver = 0;
        m_OnRoadTextureU = 0;
        m_Dir = Vector3.forward;
        m_Up = Vector3.up;
        transform.position = m_InitPos;
        transform.rotation = Quaternion.identity;
        transform.localScale = m_InitSca;
        Helpers.ResetPhysic(this);

        m_ShadowDestIntensity = 0;
        m_ShadowIntensity = 0;
        m_ShadowScale = m_ShadowInitScale;

        m_BrakeColorCoef = 0;

        m_ScaleAmpli = 0;
        m_ShadowScaleAdd = 0;

        // On a quick restart the flags set by the restart button survive to choose the panel;
        // otherwise they are cleared.
        if (!Game.instance.wasGameOverQuickRestart())
        {
            m_NeedBrakeTip = false;
            m_NeedJumpInstruction = false;
            m_NeedOrangeLineInstruction = false;
        }

        m_StartCollideTime = 0;
        m_StartEnterRingTime = 0;
        m_StartOnCenterTime = 0;
        m_bOnGround = false;
        m_CollideSectionNormal = Vector3.up;
        m_LastRestartTime = -1;
        m_bMoveTouch = false;
        m_LastDX = 0.0f;
        m_TimeSameDX = 0.0f;
        m_AccDX = 0;
        m_bIsBraking = false;
        m_BrakeStartTime = 0;
        m_LastPos = transform.position;
        m_BlinkAmpli = 0;
        m_LastdTimeInAir = 0;

        // The start push is an impulse of 20 scaled by mass. Multiplying by the mass ratio gives
        // the same starting speed whatever the rigidbody mass.
        rigidbody.AddForce(Vector3.forward * 20f * GetRigidBodyMassCoef(), ForceMode.Impulse);

        m_V2.SetActive(true);
        UpdateRingCounterText();

        // m_TimeLeft at MaxValue makes UpdateTimeText restart the countdown from the full start
        // amount.
        m_AccumulateTime = mc_StartAccumlateTime;
        m_TimeLeft = float.MaxValue;

        UpdateTimeText();
        // UpdateTimeText replaced the marker with a real value, so it is set again; the first
        // Update after Reset then restarts the countdown from that frame's time.
        m_TimeLeft = float.MaxValue;

        m_StartTime = Time.time;

        m_HUDUnderLinerAnimStartTime = Time.time;

        // A pending brake tip replaces the instruction panel, starting at the panel's position
        // with full colours.
        if (m_NeedBrakeTip)
        {
            m_HUDTipGroupGO.SetActive(true);
            m_HUDInstructionGroupTextGO.SetActive(false);
            m_HUDTipGroupGO.transform.localPosition = m_HUDInstructionGroupTextGOPosInit;
            m_HUDTipBkg.color = m_HUDInstructionBkgInitColor;
            m_HUDTipTouchText.color = m_HUDInstructionTextInitColor;
        }
        else
        {
            m_HUDTipGroupGO.SetActive(false);
            // The instruction panel appears only when the run did not come from a quick restart.
            m_HUDInstructionGroupTextGO.SetActive(!Game.instance.wasGameOverQuickRestart());

            m_HUDInstructionGroupTextGO.transform.localPosition = m_HUDInstructionGroupTextGOPosInit;
            m_HUDInstructionTouchText.text = m_HUDInstructionTouchInitText;

            // Each branch draws its own random value: the jump text when flagged or about 1 in 12;
            // else the orange-line text when flagged or 10%; else the pillar tip at 10%; otherwise
            // the text cached in Start.
            if ( m_NeedJumpInstruction ||
                (UnityEngine.Random.value < (1.0f / 12.0f)))
            {
                m_HUDInstructionTouchText.text =
                    "\n\t\t\t\tUse <color=#ff8500ff>ramps</color> to jump through rings, " +
                    "\n\t\t\t\t<color=#FFFFFFff>score points</color> and extend your play time.\n\t\t\t\t";
            }
            else if (m_NeedOrangeLineInstruction || (UnityEngine.Random.value < 0.1f))
            {
                m_HUDInstructionTouchText.text =
                    "\n\t\t\t\tStay on the <color=#ff8500ff>orange line</color> " +
                    "\n\t\t\t\tto <color=#FFFFFFff>boost</color> your speed !\n\t\t\t\t";
            }

            else if (UnityEngine.Random.value < 0.1f)
            {
                m_HUDInstructionTouchText.text =
                    "\n\t\t\t\tTip:" +
                    "\n\t\t\t\tcollide with a <color=#ff8500ff>pillar</color> to <color=#FFFFFFff>respawn</color> on the road.\n\t\t\t\t";
            }

            m_HUDInstructionGyroText.gameObject.SetActive(m_bGyro);
            m_HUDInstructionTouchText.gameObject.SetActive(!m_bGyro);
            m_HUDInstructionBkg.color = m_HUDInstructionBkgInitColor;
            m_HUDInstructionTouchText.color = m_HUDInstructionTextInitColor;
            m_HUDInstructionGyroText.color = m_HUDInstructionTextInitColor;
        }
        // Both flags are used by one Reset only; the restart button has to set them again.
        m_NeedJumpInstruction = false;
        m_NeedOrangeLineInstruction = false;

        // -1 means no wide touch yet; RetreiveMoveFromInput records the first one and Update then
        // fades the play icons.
        m_HUDInstructionPlayLeftStartTime = -1;
        m_HUDInstructionTouchIconsGO.SetActive(!m_bGyro);
        m_HUDInstructionPlayLeft.color = m_HUDInstructionPlayLeftInitColor;
        m_HUDInstructionPlayRight.color = m_HUDInstructionPlayLeftInitColor;
        m_HUDInstructionTouchRoundLeft.color = m_HUDInstructionTouchRoundInitColor;
        m_HUDInstructionTouchRoundRight.color = m_HUDInstructionTouchRoundInitColor;

        m_TouchLeftDebug.SetActive(false);
        m_TouchRightDebug.SetActive(false);

        // With the gyro, the next input read takes the current attitude as neutral.
        if(m_bGyro)
        {
            m_bNeedInitialRotation = true;
        }
    }


    // coef 0 no transparency, coef 1 visible
    public void HandleGamePlayFade(float coef)
    {
        // Below 0.02 the overlay is hidden; otherwise its alpha is half the factor, so 1 gives
        // 0.5. Update passes -1 every frame, which hides it.
        if (coef < 0.02f)
        {
            m_FadeGamePlayGUI.gameObject.SetActive(false);
            return;
        }

        m_FadeGamePlayGUI.gameObject.SetActive(true);
        Color col = m_FadeGamePlayGUI.color;
        col.a = coef*0.5f;
        m_FadeGamePlayGUI.color = col;
    }

    public void Hide()
    {
		// Hides the first child and the separate shadow object; the rigidbody and collider stay
		// active.
		transform.GetChild(0).gameObject.SetActive (false);

        m_ShadowGO.SetActive(false);
    }

    public static string FormatRingCounterText(int count)
    {
        // The format pads with zeros to one digit more than the count has: 0 gives "0", 7 gives
        // "07", 42 gives "042", 123456 gives "0123456".
        string s = "0";

        if (count >= 100000)
        {
            s = "0000000";
        }
        else if (count >= 10000)
        {
            s = "000000";
        }
        else if (count >= 1000)
        {
            s = "00000";
        }
        else if (count >= 100)
        {
            s = "0000";
        }
        else if (count >= 10)
        {
            s = "000";
        }
        else if (count > 0)
        {
            s = "00";
        }
        return count.ToString(s);
    }

    void UpdateRingCounterText()
    {
        const float refUpdateCounterDuration = 1;

        // A change in the count restarts the shake timer.
        int c = m_Stats.m_RingCount;

        if (m_LastRingCount != c)
        {
            m_LastRingCount = c;
            m_RingCountChangeStartTime = Time.time;
        }

        float dt = Time.time - m_RingCountChangeStartTime;

        // Shake radius falls with the square of elapsed time: up to 4 pixels at the change, 1
        // pixel after 0.5 s, none after 1 s.
        Vector2 offset = UnityEngine.Random.insideUnitCircle * Mathf.Pow((1 - Mathf.Clamp01(dt / refUpdateCounterDuration)), 2);
        m_RingCountText.pixelOffset = offset * 4;

        float size = m_FinalScoreTextFontSizeInit * 2;

        // m_UpdateCount rises only in FixedUpdate, so until two physics steps have run both texts
        // show every digit, the final score at double size.
        if(m_UpdateCount < 2)
        {
            m_RingCountText.gameObject.SetActive(true);
            m_RingCountText.text = "0123456789";

            m_FinalScoreText.gameObject.SetActive(true);
            m_FinalScoreText.text = "0123456789";
            m_FinalScoreText.fontSize = Mathf.CeilToInt(size);
        }
        else
        {
            m_RingCountText.text = FormatRingCounterText(c);
            m_RingCountText.gameObject.SetActive(c > 0);

            // The final score shows only after the restart button was pressed, and only for a
            // non-zero count.
            bool b = m_LastRestartTime > 0;

            m_FinalScoreText.gameObject.SetActive(b && c > 0);

            if (b)
            {

                // Font grows with the cube of seconds since restart: 0.5 s gives a 0.125 blend,
                // and the double size is reached at 1 s, where Lerp clamps.
                m_FinalScoreText.fontSize = Mathf.CeilToInt(Mathf.Lerp(m_FinalScoreTextFontSizeInit, size, Mathf.Pow(Time.time - m_LastRestartTime, 3)));
                m_FinalScoreText.text = c.ToString("0");
            }
        }
    }

    void UpdateSpeedText()
    {
        if (null == m_SpeedText)
        {
            return;
        }

        m_SpeedText.text = rigidbody.velocity.magnitude.ToString("0");
    }

    public static string FormatTime(float t)
    {
        // Example: 75.3 gives min 1, t 15.3 and the text "1:15.3".
        int min = Mathf.FloorToInt(t / 60.0f);
        t -= min * 60;
        return min.ToString("0") + ":" + t.ToString("00.0");
    }

    void InitTimeText()
    {
        // The highlighted character is drawn at 80% of the timer font size; font size 40 gives
        // "<size=32><i>".
        int i = Mathf.FloorToInt(m_BallTimeText.fontSize*0.8f);
        m_UpdateTimeTextTagStart = "<size=" + i.ToString() + "><i>";
        m_UpdateTimeTextTagEnd = "</i></size>";

        // Reused for every highlighted timer string so no new builder is made each frame.
        m_UpdateTimeStringBuilder = new StringBuilder(256);
    }

    // update m_BallTimeText and m_TimeText
    void UpdateTimeText()
    {
        // The MaxValue marker from Reset restarts the countdown here: start time now, displayed
        // time equal to the granted time, and the tick counter aligned.
        bool bResetTarget = m_TimeLeft == float.MaxValue;

        if (bResetTarget)
        {
            m_StartTimeLeft = Time.time;
            m_DisplayedAccumulateTime = m_AccumulateTime;
            m_IncDisplayedAccumulateTimeLastIntTime = Mathf.FloorToInt(Time.time * mc_IncDisplayedTimeFreq);
        }

        float d = Mathf.Max(0, Time.time - m_StartTimeLeft);
        // The remaining time is recomputed every call from the granted total minus elapsed time,
        // so adding to m_AccumulateTime extends it at once.
        m_TimeLeft = m_AccumulateTime - d;

        // Resolve Limit
        if (MainCamera.isScreenshotFakeCamera())
        {
            // With the screenshot camera, time is topped up by 15 to 30 s whenever it drops below
            // 10.
            if (m_TimeLeft < 10.0f)
            {
                m_AccumulateTime += UnityEngine.Random.Range(15.0f, 30.0f);
            }
        }

        d = m_TimeLeft;
        float iterateStep = -1;

        // After a ring the displayed value trails the granted total; every 1/8 s tick adds one
        // second and plays a tick whose offsets grow by 0.02 per consecutive tick.
        if (m_DisplayedAccumulateTime < m_AccumulateTime)
        {
            // Inc Timer anim sfx
            iterateStep = 1.0f;
            int nowIntTime = Mathf.FloorToInt(Time.time * mc_IncDisplayedTimeFreq);
            if (nowIntTime != m_IncDisplayedAccumulateTimeLastIntTime)
            {
                m_IncDisplayedAccumulateTimeLastIntTime = nowIntTime;
                m_DisplayedAccumulateTime += 1;
                MainAudioManager.instance.PlayIncTime(m_ContinousIncDisplayedAccumulateTime * 0.02f, -m_ContinousIncDisplayedAccumulateTime * 0.02f);
                ++m_ContinousIncDisplayedAccumulateTime;
            }

            // The shown time excludes the part not yet caught up: with 12 s left and a ring adding
            // 5, the display still shows 12 and climbs to 17 over five ticks (about 0.625 s), less
            // elapsed time.
            d -= m_AccumulateTime - m_DisplayedAccumulateTime;
        }
        else
        {
            m_ContinousIncDisplayedAccumulateTime = 0;
        }

        if (d < 0) { d = 0; }

        if (null != m_TimeText)
        {
            m_TimeText.text = "TIME: " + d.ToString("000.0");
            m_TimeText.gameObject.SetActive(CanCameraFollow());
        }

        if (null != m_BallTimeText)
        {
            // The highlight sweep lasts 1 s after a ring entry while catching up, otherwise 0.3 s.
            if (iterateStep < 0)
            {
                iterateStep = 0.3f;
            }

            string text = FormatTime(d);

            float duration = Time.time - m_StartEnterRingTime;

            if (duration < iterateStep)
            {
                int length = text.Length;
                // Phase repeats every 0.3 s and stays below 1, so offset runs 0..length-1; for
                // "1:15.3" at phase 0.5 the offset is 3 and the bold character is the second '5'.
                duration = Mathf.Clamp01(Mathf.Repeat(duration, 0.3f) / 0.3f);
                int offset = Mathf.FloorToInt(length * duration);

                m_UpdateTimeStringBuilder.Length = 0;
                m_UpdateTimeStringBuilder.Append(text, 0, offset);
                m_UpdateTimeStringBuilder.Append(m_UpdateTimeTextTagStart);
                m_UpdateTimeStringBuilder.Append("<b>");
                m_UpdateTimeStringBuilder.Append(text, offset, 1);
                m_UpdateTimeStringBuilder.Append("</b>");
                m_UpdateTimeStringBuilder.Append(m_UpdateTimeTextTagEnd);
                m_UpdateTimeStringBuilder.Append(text, offset+1, length-(offset+1));

                m_BallTimeText.text = m_UpdateTimeStringBuilder.ToString();
            }
            else
            {
                m_BallTimeText.text = text;
            }
            m_BallTimeText.gameObject.SetActive(CanCameraFollow());
        }

        if (Game.instance.IsGamePlayRunning())
        {
            // While play runs, visibility is recomputed and overrides the CanCameraFollow value
            // set above.
            const float mc_refBlinkDuration = 1.0f;
            bool isVisible = CanCameraFollow();

            if (m_TimeLeft < mc_OutOfTimeStartTime)
            {


                if (m_TimeLeft <= 0)
                {
                    MainAudioManager.instance.FinishWarning(false);
                }
                else
                {
                    MainAudioManager.instance.PlayWarning(false, Vector3.zero, 1.0f);
                }

                //  blink turn if low
                isVisible = (Mathf.Repeat(Time.time, mc_refBlinkDuration)) > (mc_refBlinkDuration * 0.3f);

                // Once time is negative the timer stays hidden.
                if (m_TimeLeft < 0)
                {
                    isVisible = false;
                }
            }
            else
            {
                MainAudioManager.instance.StopWarning(false);
            }

            if (null != m_TimeText)
            {
                m_TimeText.gameObject.SetActive(isVisible);
            }

            if (null != m_BallTimeText)
            {
                m_BallTimeText.gameObject.SetActive(isVisible);
            }
        }
        

    }

    

    public float GetStartCollideTime()
    {
        return m_StartCollideTime;
    }

    public Vector3 GetCollideSectionNormal()
    {
        return m_CollideSectionNormal;
    }

    public float GetStartOnCenterTime()
    {
        return m_StartOnCenterTime;
    }

     /// <summary>
     /// Dispatches on the other object's name: road sections first, then fans, then jumps. Any
     /// impact raises camera and sound feedback, and the collision time is always stamped.
     /// </summary>
     void OnCollisionEnter(Collision col)
    {
        bool bCollideImpact = false;

        if (HandleSectionCollision(col, true))
        {

        }
		else if(col.gameObject.name.IndexOf( "Fan") >= 0)
		{
			// A fan removes 30% of the relative velocity and is moved 50 units up.
			rigidbody.velocity -= col.relativeVelocity*0.3f; 

            Transform fan = col.gameObject.transform;
			fan.localPosition += Vector3.up *10 *5;
			bCollideImpact = true;
		}
		else if(col.gameObject.name.IndexOf( "Jump") >= 0)
		{
            m_Stats.m_JumpCount++;


            Transform jump = col.gameObject.transform;
            bool bFasthForward = false;

            // A jump taller than unit scale pushes the ball back by half the relative velocity and
            // is moved 6 units down.
            if(jump.localScale.y > 1.0f)
            {
                // strong unhook jump
                rigidbody.velocity -= col.relativeVelocity * 0.5f;
                jump.localPosition -= Vector3.up * 6;
                bCollideImpact = true;
            }
            else
            {
                // A contact below local y -1.1 of a low jump stops the ball, launches it with an
                // impulse of 20 along the jump's forward, places it 6 units above the jump and
                // counts a pillar hit.
                for(int i=0; i < col.contacts.Length; i++)
                {
                    float val = jump.InverseTransformPoint(col.contacts[i].point).y;
                    if(val < -1.1f)
                    {
                        bCollideImpact = true;

                        rigidbody.velocity = Vector3.zero;
                        rigidbody.AddForce(jump.rotation * Vector3.forward * 20f * GetRigidBodyMassCoef(), ForceMode.Impulse);
                        
                        rigidbody.position = jump.position + jump.rotation * Vector3.up * 6;
                        bFasthForward = true;
                        ++m_Stats.m_PillarCount;
                        break;
                    }
                }
            }

            // Otherwise each contact whose normal lies mostly along the jump's sideways axis
            // removes half of the ball's sideways velocity.
            if(!bFasthForward)
            {
                for (int i = 0; i < col.contacts.Length; i++)
                {
                    float val = Mathf.Abs(Vector3.Dot(jump.right, col.contacts[i].normal));
                    if (val > 0.5f)
                    {
                        m_DebugJumpCollision = jump.right * Vector3.Dot(jump.right, rigidbody.velocity)*0.5f;
                        rigidbody.velocity -= m_DebugJumpCollision;
                    }
                }
            }
		}

        if (bCollideImpact)
        {
            float f = col.relativeVelocity.magnitude;
            MainCamera.instance.StartVibra(2 * 0.01f);
            // Oscillation scales with impact speed: a relative speed of 70 gives 0.5; 140 or more
            // gives 1.
            MainCamera.instance.StartOscillation(Mathf.Clamp01(f * 0.5f / mc_RefSpeed));
            MainAudioManager.instance.PlayImpact(rigidbody.position, f);
        }
        // Every collision counts as contact; Update turns this stamp into on-ground state and
        // in-air time.
        m_StartCollideTime = Time.time;
    }

    // Define if the point is on the road
    void OnCollisionStay(Collision col)
    {
        // Called every physics step while touching, so a ball rolling on the road keeps
        // m_StartCollideTime fresh and stays grounded.
        HandleSectionCollision(col, false);
        m_StartCollideTime = Time.time;
    }

    /// <summary>
    /// Returns false for anything whose name lacks "Section". For sections it averages the contact
    /// normals, reacts to hard landings on entry, and reads the road texture under the first
    /// contact to brake on the edge strip or boost on the centre strip.
    /// </summary>
    bool HandleSectionCollision(Collision col, bool bEnter)
    {
        if (col.gameObject.name.LastIndexOf("Section") >= 0)
        {
            // Normals are summed here; only with more than one contact is the sum averaged and
            // normalised below, so a single contact keeps its raw normal.
            m_CollideSectionNormal = Vector3.zero;
            float vel = rigidbody.velocity.magnitude;
            Vector3 velNormalized = rigidbody.velocity.normalized;

            ContactPoint[] contacts = col.contacts;
            for (int i = 0; i < contacts.Length; i++)
            {
                ContactPoint p = contacts[i];
                m_CollideSectionNormal += p.normal;
                if (bEnter)
                {
                    // A bounce counts only on entry, above speed 10, more than 1 s after the
                    // previous collision, and against a non-vertical surface.
                    if (vel > 10.0f)
                    {
                        float f = Mathf.Abs(Vector3.Dot(p.normal, velNormalized));

                        if ((Time.time - m_StartCollideTime) > 1.0f)
                        {
                            if (p.normal.y != 0)
                            {
                                // Strength grows with the vertical part of the hit: landing
                                // straight down on flat road at speed 35 gives f = 35 × 1 / 70 =
                                // 0.5, adding 1 to the shadow growth.
                                f = Mathf.Clamp01(vel * 1 * Mathf.Abs(velNormalized.y * p.normal.y) / mc_RefSpeed);
                                MainAudioManager.instance.PlayImpactRoad(p.point, vel);
                                m_ScaleAmpli += 0.3f;
                                m_ShadowScaleAdd += f * 2;
                                m_BounceDebug = f;
                                m_BounceNormalDebug = p.normal;
                                m_BounceVelocityDebug = velNormalized;

                                MainCamera.instance.StartOscillation(f);
                            }
                        }
                    }
                }

                if (i == 0)
                {
                    Vector3 normal = p.normal;
                    RaycastHit hit;
                    // A ray from 0.5 above the first contact back along its normal, length 1,
                    // finds the texture coordinate under the ball.
                    if (col.collider.Raycast(new Ray(p.point + normal * 0.5f, -normal), out hit, 1))
                    {
                        float texU = Mathf.Abs(hit.textureCoord.x);
                        m_OnRoadTextureU = texU;
                        // Edge strip above 15 speed: an impulse against velocity of 3% rising to
                        // 7%; at speed 50 the blend is 0.5, giving 5%.
                        if (texU > 0.9f)
                        {
                            if (vel > 15)
                            {
                                MainCamera.instance.StartVibra(2 * 0.01f);
                                rigidbody.AddForce(-rigidbody.velocity * Mathf.Lerp(0.03f, 0.07f, (vel - 15) / mc_RefSpeed), ForceMode.Impulse);
                            }
                        }
                        else if (texU <= 0.12f)
                        {
                            // Centre strip: speedBoost is 1.3 at rest, falling to 1.0 at speed 49
                            // and above.
                            float speedBoost = Mathf.Lerp(1.3f, 1.0f, vel / 49.0f);
                            float coef = mc_OnCenterBoost * GetRigidBodyMassCoef() * speedBoost * m_RigidBodyDragInitRefCoef;
                            m_StartOnCenterTime = Time.time;

                            float refSpeed = vel;
                            if (refSpeed < mc_MaxSpeedCenterBoost)
                            {
                                if (rigidbody.velocity.y <= 0)
                                {
                                    // Velocity divided by speed times coef is a push of fixed size
                                    // coef along travel; at speed 24.5 with mass and drag factors
                                    // of 1, coef = 0.2 × 1.15 = 0.23. It is skipped while
                                    // climbing.
                                    rigidbody.AddForce(rigidbody.velocity * (coef / (refSpeed)), ForceMode.Impulse);
                                }
                            }
                        }
                    }
                }
            }
            if (col.contacts.Length > 1)
            {
                m_CollideSectionNormal /= col.contacts.Length;
                m_CollideSectionNormal.Normalize();
            }
            return true;
        }
        return false;
    }

    public float GetLastDX()
    {
        return m_LastDX;
    }

    public bool IsBraking()
    {
        return m_bIsBraking;
    }


    void FixedUpdate()
    {
        // No physics input while the exit screen is open or play is not running.
        if (ExitScreen.IsEnable())
        {
            return;
        }
        if (!Game.instance.IsGamePlayRunning())
        {
            return;
        }
        ++m_UpdateCount;
        if (!m_bFirstUpdateDone)
        {
            m_bFirstFixedUpdateDone = true;
        }
        float brakeAmount;

        // Brake amount is clamped to 0..1 here; gyro tilt can report values above 1.
        float dx = RetreiveMoveFromInput(out brakeAmount);

        brakeAmount = Mathf.Clamp01( brakeAmount);

        m_bMoveTouch = (dx != 0);
        // Stats, brake drag, hold timers and m_AccDX update at most once per rendered frame; extra
        // physics steps in that frame reuse m_LastDX.
        if (m_LastFixedUpdateFrameCount != Time.frameCount)
        {
            // One physic update per frame
            m_LastFixedUpdateFrameCount = Time.frameCount;

            if (dx < 0)
            {
                m_Stats.m_LeftTouchCount++;
            }
            if (dx > 0)
            {
                m_Stats.m_RightTouchCount++;
            }

            if (m_bIsBraking)
            {
                if (brakeAmount > 0)
                {
                    // Records the longest single brake hold of the run.
                    m_Stats.m_BrakeTime = Mathf.Max(Time.time - m_BrakeStartTime, m_Stats.m_BrakeTime);
                }
            }
            else
            {
                if (brakeAmount > 0)
                {
                    m_BrakeStartTime = Time.time;
                }
            }
            m_bIsBraking = false;

            if (brakeAmount > 0)
            {
                m_bIsBraking = true;

                Vector3 v = rigidbody.velocity;

                float refDrag = m_RigidbodyDragInit;
                float coef = 0.1f;

                // On the ground drag eases toward 1, with a step of 0.2 / drag factor × brake
                // amount.
                if (m_bOnGround)
                {
                    refDrag = 1;
                    coef = 0.2f / m_RigidBodyDragInitRefCoef;
                }
                else
                {
                    // In the air, unless moving almost vertically, full brake scales horizontal
                    // speed by 0.98 and pushes vertical velocity down by 1% of its size, every
                    // physics step.
                    if (Mathf.Abs(v.normalized.y) < 0.9f)
                    {
                        float brakeDownCoef = Mathf.Lerp(1, 0.98f, brakeAmount);
                        v.x *= brakeDownCoef;
                        v.z *= brakeDownCoef;
                        v.y -= Mathf.Abs(v.y) * Mathf.Lerp(0, 0.01f, brakeAmount);
                    }
                }

                rigidbody.velocity = v;

                // In the air drag eases toward the inspector drag by 10% × brake amount per step.
                rigidbody.drag = Mathf.Lerp(rigidbody.drag, refDrag, coef * brakeAmount);

                // With touch, both sides held brakes with no steering; if one side had been held
                // at least 0.05 s just before, its direction is kept so braking still turns.
                if (!m_bGyro && dx == 0) // gyro has no automatic dx
                {
                    if (m_TimeSameDX >= mc_TimeBrakeKeepDX && m_LastDX != 0)
                    {
                        dx = m_LastDX;
                    }
                    else
                    {
                        m_TimeSameDX = 0;
                    }
                }
            }
            else
            {
                if (m_bOnGround)
                {
                    rigidbody.drag = m_RigidbodyDragInit;
                }
                else
                {
                    rigidbody.drag = mc_AirDrag;
                }
            }

            // Hold time advances only when not braking (or with the gyro), so it freezes during a
            // touch brake and the kept direction stays available.
            if (brakeAmount <= 0 || m_bGyro)
            {
                if (dx != 0 && Mathf.Sign(m_LastDX) == Mathf.Sign(dx))
                {
                    m_TimeSameDX += Time.fixedDeltaTime;
                }
                else
                {
                    m_TimeSameDX = 0;
                }
            }

            // The steering multiplier returns to 1 on braking, release or a change of direction.
            if (brakeAmount > 0 || dx == 0 || Mathf.Sign(m_LastDX) != Mathf.Sign(dx))
            {
                m_AccDX = 1;
            }
            m_AccDX = Mathf.Clamp(m_AccDX, 0, mc_maxAcc);

            m_LastDX = dx;

        }
        else
        {
            dx = m_LastDX;

        }

        float amp = m_AccDX;

        // Touch steering is scaled by the multiplier; gyro steering is already analogue.
        if (!m_bGyro)
        {
            dx = dx * amp;
        }

        Vector3 v0 = rigidbody.velocity;
        Vector3 v0Normalized = v0.normalized;
        float v0Mag = v0.magnitude;

        // Cross(up, travel direction) points to the right of travel, so positive dx steers right.
        Vector3 perp = Vector3.Cross(Vector3.up, v0Normalized).normalized;

        bool b = true;
        if (IsOnGround())
        {
            // Auto-brake strength grows with the square of speed: 0.05 at speed 70, 0.0125 at 35.
            float norMag = Mathf.Lerp(0, 0.05f, Mathf.Pow(v0Mag / mc_RefSpeed, 2));

            // Automatic braking starts once the same steering direction has been held for more
            // than 0.2 s. It reaches its full weight at 1.2 s, and the Lerp factor then caps at 0.6.
            float testCoef = Mathf.Clamp01(m_TimeSameDX - 0.2f);
            if (testCoef > 0)
            {
                b = false;
                // Example: held 0.7 s gives testCoef 0.5 and a blend of 0.3; at speed 70 with dx 1
                // about 1.5% of velocity is removed per step.
                m_AutoBrakeCoef = Mathf.Lerp(0, norMag * Mathf.Abs(dx), testCoef * 0.6f);
            }
        }
        if (b)
        {
            // Without a long held turn the auto-brake decays by 10% per step and snaps to zero
            // below 0.001.
            m_AutoBrakeCoef = Mathf.Lerp(m_AutoBrakeCoef, 0, 0.1f);
            if (m_AutoBrakeCoef < 0.001f)
            {
                m_AutoBrakeCoef = 0;
            }
        }
        rigidbody.AddForce(v0 * -m_AutoBrakeCoef, ForceMode.VelocityChange);


        // Lateral acceleration is |dx| × max(1, 0.7 × speed): at speed 50 and dx 1 that is 35
        // units/s², with a floor of 1 below about speed 1.43.
        rigidbody.AddForce(perp * dx * Mathf.Max(1, v0Mag*0.7f), ForceMode.Acceleration);
    }

    /// <summary>
    /// Returns steering in -1..1 for touch or -2..2 for gyro, and sets brake amount through the out
    /// parameter. Input is ignored during the first second of a run.
    /// </summary>
    float RetreiveMoveFromInput(out float brakeAmount)
    {
        float dx = 0;
        
        brakeAmount = 0;
        if (Time.time - m_StartTime < 1.0f)
        {
            return 0;
        }

        if (m_bGyro)
        {
            if(m_bNeedInitialRotation)
            {
                m_bNeedInitialRotation = false;
                // Get the inverse of the current gyroscope rotation.
                m_InverseInitialRotation = Quaternion.Inverse(Input.gyro.attitude);
               
            }
           
            // Rotation relative to the initial gyroscope rotation.
            m_GyroDeltaRotation = m_InverseInitialRotation * Input.gyro.attitude;

            m_GyroDir = m_GyroDeltaRotation * Vector3.forward;
            
            if (m_GyroDir.y < -0.1f)
            {
                // Tilting forward past -0.1 brakes at three times the drop: y = -0.2 gives 0.6,
                // and FixedUpdate clamps anything past about -0.33 to 1.
                brakeAmount = -m_GyroDir.y *3;
            }
            if (Mathf.Abs(m_GyroDir.x) < 0.01f)
            {
                dx = 0;
            }
            else
            {
                float sign = Mathf.Sign(m_GyroDir.x);
                float x = Mathf.Abs(m_GyroDir.x);

                // Response curve |x|^1.3 × 8 clamped to 1, then doubled: x = 0.1 gives about 0.40,
                // then 0.80. Sideways tilt under 0.01 is a dead zone.
                dx = Mathf.Clamp(sign * Mathf.Pow(x, 1.3f) * 8, -1, 1);

                dx = dx * 2;
            }
        }
        else
        {
           
            TouchManager manager = TouchManager.instance;
            float amp = 1.0f;

            int maxFingerId = manager.GetCurrentMaxFingerID() + 1;
            bool bLeft = false;
            bool bRight = false;
            // Finger ids up to the highest current one are scanned; a touch left of centre sets
            // the left flag and one right of centre the right flag, with later fingers on a side
            // overwriting earlier ones.
            for (int fingerId = 0; fingerId < maxFingerId; fingerId++)
            {
                InputTouch.Touch t = manager.SearchTouchWithFingerId(fingerId);
                if (t != null)
                {
                    bool bHeld = t.IsHeld();
                    Vector2 pos = t.CpuCenteredPos();

                    if (pos.x < 0)
                    {
                        bLeft = bHeld;
                    }
                    if (pos.x > 0)
                    {
                        bRight = bHeld;
                    }

                    if(bHeld && m_HUDInstructionPlayLeftStartTime < 0)
                    {
                        // A held touch beyond 40% of the half screen width from centre starts the
                        // fade of the play icons, once per run.
                        if ((Mathf.Abs(pos.x) / (Screen.width*0.5f)) > 0.4f)
                        {

                            m_HUDInstructionPlayLeftStartTime = Time.time;
                        }
                    }
                }
            }
            if (bLeft || bRight)
            {
                // Both sides held means a full brake with no steering.
                if (bLeft && bRight)
                {
                    dx = 0;
                    brakeAmount = 1.0f;
                    return 0;
                }
                else
                {
                    if (bLeft)
                    {
                        dx = dx + (-1);
                    }
                    else if (bRight)
                    {
                        dx = dx + 1;
                    }
                }
                dx = Mathf.Clamp(dx, -1, 1);
            }
            dx = dx * amp;
        }
        return dx;
    }

    public void AddScoreRing()
    {
        // The ring also extends the countdown by five seconds (at least one); UpdateTimeText
        // animates the displayed time up to the new total.
        m_Stats.m_RingCount++;
        
        float dt = mc_BaseAddTime;
        m_AccumulateTime += Mathf.Max(1, dt);
        m_AddScoreRingStartTime = Time.time;

        m_HUDUnderLinerAnimStartTime = Time.time;
    }

    public bool AutoSetNeedJumpInstruction()
    {
        // A jump instruction is needed when the run had no jump hit or no ring.
        m_NeedJumpInstruction = (m_Stats.m_JumpCount < 1 || m_Stats.m_RingCount < 1);
        return m_NeedJumpInstruction;
    }

    public bool AutoSetNeedOrangeLineInstruction()
    {
        // The orange-line instruction is needed when top ground speed stayed below the reference
        // speed.
        m_NeedOrangeLineInstruction = m_Stats.m_MaxSpeed < mc_RefSpeed;
        return m_NeedOrangeLineInstruction;
    }

    public bool HasNeverUsedBrake()
    {
        if (IsUseGyro())
        {
            return false;
        }
        // True only with touch input, a longest brake under 0.05 s, and at least one steering
        // touch this run.
        return m_Stats.m_BrakeTime < mc_TimeBrakeKeepDX && (m_Stats.m_LeftTouchCount > 0 || m_Stats.m_RightTouchCount > 0);
    }

    float CpuDistanceShadowIntensityCoef()
    {
        // Shadow strength is full within 5.75 units of the camera and falls by 0.05 per unit, e.g.
        // 0.5 at 15.75 and 0 from 25.75.
        return 1 - Mathf.Clamp01((Mathf.Sqrt( MainCamera.instance.CpuSqrDistance(transform.position)) - 5.75f) * 0.05f);
    }

    void SetShadowMaterialColor(Color col)
    {
        m_ShadowGO.renderer.material.color = col;
    }



    #region Update
    // Update is called once per frame
    void Update () 
    {
        // Nothing updates while the exit screen is open, including the shadow position.
        if (ExitScreen.IsEnable())
        {
            return;
        }
        m_ShadowGO.transform.position = transform.position + Vector3.up * mc_ShadowY;
        
        UpdateTimeText();



        // In-air camera shake is cleared every frame and set again below only after 2 s without
        // contact.
        MainCamera.instance.SetInAirShakeCoef(0);

        HandleGamePlayFade(-1);
        UpdateRingCounterText();
        UpdateSpeedText();
        // Keeps the shadow coloured when play is not running; the run branch below sets it again.
        SetShadowMaterialColor(m_ShadowInitColor * m_ShadowIntensity * CpuDistanceShadowIntensityCoef());

        if (!Game.instance.IsGamePlayRunning())
        {
            return;
        }

        // A finger-0 release over the restart button ends the run as a quick restart, first
        // storing the brake-tip and jump-instruction flags that the next Reset uses.
        if (m_bFirstUpdateDone && !MainCamera.instance.m_Fade.IsFading())
        {
            InputTouch.Touch t = TouchManager.instance.SearchTouchWithFingerId(0);

            if (t != null && t.IsTouchUp())
            {
                if (m_RestartGUIText.HitTest(t.position))
                {
                    MainAudioManager.instance.PlayBeep0();
                    m_NeedBrakeTip = HasNeverUsedBrake();
                    AutoSetNeedJumpInstruction();

                    m_V2.SetActive(false);
                    m_LastRestartTime = Time.time;
                    GameOverScreen.UpdateLeaderboardAndAchievement();
                    Game.instance.GameOver(true);
                    return;
                }
            }
        }

        // Help instruction


        if (m_HUDInstructionGroupTextGO.activeSelf || m_HUDTipGroupGO.activeSelf)
        {
            float t = Time.time - m_StartTime;


            if (m_NeedBrakeTip)
            {
                Vector3 pos = m_HUDInstructionGroupTextGOPosInit;
                // The brake tip slides from y 0.5 to its rest position between 2.0 and 2.9 s into
                // the run; Lerp clamps outside that span.
                pos.y = Mathf.Lerp(0.5f, pos.y
                    , (t - 2.0f) / 0.90000004f);
                m_HUDTipGroupGO.transform.localPosition = pos;
            }

            if (t > mc_InstructionTime)
            {
                
                t -= mc_InstructionTime;
                // After 3 s the background fades toward transparent black, reaching half at 4 s,
                // when both panels are hidden.
                if (t > 1)
                {
                    m_NeedBrakeTip = false;
                    m_HUDInstructionGroupTextGO.SetActive(false);                    
                    m_HUDTipGroupGO.SetActive(false);

                }
                else
                {
                    Color col = Color.Lerp(m_HUDInstructionBkgInitColor, MyColorAlpha.black(0), t * 0.5f);
                    m_HUDInstructionBkg.color = col;
                    m_HUDTipBkg.color = col;
                }
                
            }
        }

        float amp = 1;

        if (m_HUDInstructionPlayLeftStartTime >= 0)
        {
            float t = Time.time - m_HUDInstructionPlayLeftStartTime;

            // After the first wide touch, the play icons fade out over 1.5 s. The same fade also
            // dims the pulsing round icons.
            if (t >= 1.5f)
            {
                m_HUDInstructionPlayLeftStartTime = -1;
                m_HUDInstructionTouchIconsGO.SetActive(false);

            }
            else
            {
                Color c = m_HUDInstructionPlayLeftInitColor;
                amp = 1 - Mathf.Clamp01(t / 1.5f);
                c.a *= amp;
                m_HUDInstructionPlayLeft.color = c;
                m_HUDInstructionPlayRight.color = c;
            }
        }
        if (m_HUDInstructionTouchIconsGO.activeSelf)
        {

            Color c = m_HUDInstructionTouchRoundInitColor;
            // Round icons pulse with |cos(4t) × sin(5t)|, dimmed by the play-icon fade factor.
            c.a *= Mathf.Abs(Mathf.Cos(Time.time * 4) * Mathf.Sin(Time.time * 5)) * amp;
                
            m_HUDInstructionTouchRoundLeft.color = c;
            m_HUDInstructionTouchRoundRight.color = c;
        }

        if (null != m_GOText && m_GOText.gameObject.activeSelf)
        {
            // The GO text is hidden for good 1.5 s after the run starts.
            bool b = Time.time - m_StartTime < 1.5f;
            m_GOText.gameObject.SetActive(b);
        }



       

        amp = 1;

        // Out of time: the ball fades from alpha 1 to 0.1 over 1.25 s (half way, -0.625 s gives
        // 0.55), then the run ends.
        if (m_TimeLeft < -mc_GameOverExtraTime)
        {
            Game.instance.GameOver(false);
            return;
        }

        if (m_TimeLeft < 0)
        {
            amp = Mathf.Lerp(1, mc_DisappearColorCoef, -m_TimeLeft / mc_GameOverExtraTime);
        }

        {
            Vector3 ballPos = transform.position;

            // The first running Update stamps a collision so the ball starts grounded, and starts
            // the motor sound.
            if (!m_bFirstUpdateDone)
            {
                m_bFirstUpdateDone = true;
                m_StartCollideTime = Time.time;
                MainAudioManager.instance.StartPlayMotor(ballPos);
            }

            // 1 right after touching the centre strip, falling to 0 over 0.5 s.
            float coefOnCenter = 1.0f - Mathf.Clamp01((Time.time - m_StartOnCenterTime) * 2);

            m_Stats.m_TotDistance += (ballPos - m_LastPos).magnitude;
            // Each new whole 1000 units of distance records the ring count reached at that point.
            int mileStone = Mathf.FloorToInt(m_Stats.m_TotDistance / 1000.0f);
            if (mileStone != m_Stats.m_LastMileStone)
            {
                m_Stats.m_LastMileStone = mileStone;
                m_Stats.m_RingCountMileStone.Add(m_Stats.m_RingCount);
            }


            float playerSpeed = rigidbody.velocity.magnitude;
            m_Stats.m_TotTime += Time.deltaTime;
            if (m_bOnGround)
            {
                m_Stats.m_MaxSpeed = Mathf.Max(playerSpeed, m_Stats.m_MaxSpeed);
            }

            float duration = Time.time - m_StartCollideTime;

            if (duration >= 2)
            {
                // After 2 s without contact, shake grows over the next second, scaled by speed: at
                // speed 70 it reaches 0.01 × 0.7.
                MainCamera.instance.SetInAirShakeCoef(Mathf.Lerp(0, 0.01f, 0.7f * playerSpeed * Mathf.Clamp01(duration - 2) / mc_RefSpeed));
            }

            float pitchCoef = m_MotorPitchCoefInAir.Evaluate(duration);
            // In the first second after contact at speeds below 40, pitch above 1 is halved toward
            // 1, e.g. 1.4 becomes 1.2.
            if (duration < 1 && playerSpeed < 40 && pitchCoef > 1)
            {
                pitchCoef -= (pitchCoef - 1) * 0.5f;
            }

            // Motor volume falls as 1 - (0.3 × air time)², reaching 0 at about 3.33 s; within 0.3
            // s of a camera vibration it dips randomly to 50-100%.
            float volumeCoef = 1.0f - Mathf.Clamp01(Mathf.Pow(duration * 0.3f, 2));

            if( (Time.time - MainCamera.instance.GetStartVibraTime()) < 0.3f)
            {
                volumeCoef *= UnityEngine.Random.Range(0.5f, 1);
            }
           
            volumeCoef = Mathf.Max(0, volumeCoef);

            pitchCoef = Mathf.Max(0.1f, pitchCoef);

            MainAudioManager.instance.UpdatePlayMotor(coefOnCenter, ballPos, playerSpeed, pitchCoef, volumeCoef);

            int i = -1;
            Road road = Road.instance;
            // The search continues after each ring found, so several rings crossed between the
            // last and current position each give the boost. It stops when no ring is found.
            do
            {
                // Searches for rings crossed on the segment from the last position to the current
                // one, starting after the previous hit.
                i = road.FindCircle(i + 1, m_LastPos, ballPos);
                if (i >= 0)
                {
                    // enter ring
                    MainAudioManager.instance.PlayEnterRing(Vector3.Lerp(ballPos, road.GetCirclePos(i), 0.3f));
                    MainCamera.instance.StartShake();
                    m_StartEnterRingTime = Time.time;

                    rigidbody.AddForce(rigidbody.velocity.normalized * mc_EnterRingBoost, ForceMode.Impulse);
                }
            } while (i >= 0);

            UpdateRingCounterText();
            m_LastPos = transform.position;

            m_Dir = rigidbody.velocity.normalized;

            duration = Time.time - m_StartCollideTime;
            // Grounded means a collision within the last 0.3 s.
            m_bOnGround = duration <= 0.3f;

            if (!m_bOnGround)
            {
                m_Stats.m_InAirTime += Time.deltaTime;
            }

            // Air time counts from the later of the last contact and the last ring entry, so
            // passing a ring restarts the in-air clock.
            duration = Time.time - Mathf.Max(m_StartCollideTime, m_StartEnterRingTime);
            m_LastdTimeInAir = duration;

            const float mc_TriggerWarningTime = 3.1499999f;
            // Restart button alpha is 0 until 2.8 s in the air and full at 3.8 s, never below the
            // 0.1 floor.
            float displayRestartCoef = Mathf.Clamp(((duration - mc_TriggerDisplayRestartTime) * 1), 0, 7.0f);

            displayRestartCoef = Mathf.Clamp01(displayRestartCoef);

            Color cAlpha = m_RestartColorInit;
            cAlpha.a *= displayRestartCoef;
            cAlpha.a = Mathf.Max(cAlpha.a, mc_DisappearColorCoef);
            m_RestartGUIText.color = cAlpha;

            // The run ends 8.25 s after the last contact or ring; from 7 s the ball fades toward
            // 0.1.
            if (duration >= (mc_InAirMaxTime + mc_GameOverExtraTime))
            {
                Game.instance.GameOver(false);
                return;
            }
            if (duration >= mc_InAirMaxTime)
            {
                float coef2 = (duration - mc_InAirMaxTime) / mc_GameOverExtraTime;
                amp = Mathf.Lerp(1, mc_DisappearColorCoef, coef2);
                amp = Mathf.Clamp01(amp);

            }

            // Right after contact, up to 30% of alpha is removed according to the camera yaw
            // result, easing to none 2 s later.
            float camYawCoef = 1 - MainCamera.instance.GetYawResultCoef() * Mathf.Lerp(0.3f, 0, (Time.time - m_StartCollideTime) * 0.5f);

            // 1 while the texture U is 0.9 or less, 0 at 1.0, so the shadow fades out over the
            // edge strip.
            float uCoef = Mathf.Lerp(1, 0, (m_OnRoadTextureU - 0.9f) / 0.1f);

            Vector3 destScale = m_ShadowInitScale;
            float destAdd = 0;
            float destSpeed = 0.3f;
            // Bounce growth decays each frame and pulls the target shadow scale, brake weight and
            // easing speed toward their braking values.
            m_ShadowScaleAdd *= Mathf.Pow(0.9f, MainBase.rTime);
            destScale = Vector3.Lerp(destScale, Vector3.one * m_ShadowBrakeScale, m_ShadowScaleAdd);
            destAdd = Mathf.Lerp(destAdd, 1, m_ShadowScaleAdd);
            destSpeed = Mathf.Lerp(destSpeed, 1, m_ShadowScaleAdd);
            // Braking always targets the full brake colour; on the ground it also forces the brake
            // shadow scale, and vibrates above speed 3.
            if (m_bIsBraking)
            {
                destAdd = 1;
                if (m_bOnGround)
                {
                    destScale = Vector3.one * m_ShadowBrakeScale;

                    if(rigidbody.velocity.magnitude > 3)
                    {
                        MainCamera.instance.StartVibra(0.01f);
                    }
                }
            }

            m_BrakeColorCoef = Mathf.Lerp(m_BrakeColorCoef, destAdd, destSpeed * MainBase.rTime);

            if (m_bOnGround)
            {
                m_ShadowDestIntensity = 1;
            }
            else
            {
                m_ShadowDestIntensity = 0;
            }
            // Shadow eases toward 1 when grounded and 0 when airborne at a rate of 0.3 per rTime.
            m_ShadowIntensity = Mathf.Lerp(m_ShadowIntensity, m_ShadowDestIntensity, 0.3f * MainBase.rTime);
            m_ShadowIntensity *= CpuDistanceShadowIntensityCoef();

            float shadowCoef = m_ShadowIntensity * amp;

            Color colShadow = Color.Lerp(MyColorAlpha.black(0), m_ShadowInitColor, shadowCoef);
            colShadow.a *= camYawCoef * uCoef;

            float nightCoef = Road.instance.GetNightCoef();

            // The highlight shows only at night and fades as the brake colour takes over.
            Color colShadowHilight = Color.Lerp(MyColorAlpha.black(0), m_HightlightInitColor, shadowCoef) * nightCoef * (1 - m_BrakeColorCoef);
            colShadowHilight *= uCoef;

            // Specular follows the cube of the night factor, so night 0.5 blends only 12.5% toward
            // the night colour.
            m_Material.SetColor(m_SpecularPropertyID, Color.Lerp(m_DaySpecularColor, m_NightSpecularColor, Mathf.Pow(nightCoef,3)));
            m_ShadowScale = Vector3.Lerp(m_ShadowScale, destScale, 0.1f * MainBase.rTime);
            m_ShadowGO.transform.localScale = m_ShadowScale;
            SetShadowMaterialColor(colShadow);
            m_HightlightGO.renderer.material.color = colShadowHilight;

            float tt = ((duration - mc_TriggerWarningTime) / mc_InAirMaxTime);

            
            // 0 until 3.15 s in the air, rising by 1/7 per second: 6.65 s gives 0.5 and 10.15 s
            // gives 1.
            m_CoefAirToGameOver = Mathf.Clamp01(tt);

            float a2 = 0;
            float ampplitude;


            // react center
            if (duration >= mc_TriggerWarningTime)
            {
                // During the warning the alpha pulses between 0.4 and 1; warning volume rises over
                // about 0.45 s, its peak falling from 1 to 0.4 during the first second past 7 s.
                ampplitude = 1 - Mathf.Abs(Mathf.Cos(Time.time * 10f)) * 0.6f;
                MainAudioManager.instance.PlayWarning(true, transform.position, Mathf.Lerp(0, 1 - 0.6f* Mathf.Clamp01(((duration-mc_InAirMaxTime)* 1)), (duration - mc_TriggerWarningTime) * 2.2f));
            }
            else
            {
                // Before the warning, alpha falls from 1 to 0.5; a2 uses the same value so the
                // colour moves toward the game-over colour.
                ampplitude = Mathf.Lerp(1, 0.5f, duration / mc_TriggerWarningTime);
                a2 = ampplitude;
                MainAudioManager.instance.StopWarning(true);
            }

            // HUD fade starts at 3.15 s and reaches full transparency at 3.15 + 7/4 = 4.9 s;
            // negative values clamp to fully visible.
            float alphaHuD = 4 * (duration - mc_TriggerWarningTime) / mc_InAirMaxTime;

            Color cUI = m_BallTimeTextColorInit;
            cUI.a = Mathf.Lerp(m_BallTimeTextColorInit.a, 0, alphaHuD);
            m_BallTimeText.color = cUI;

            cUI = m_HUDUnderLineColorInit;
            cUI.a = Mathf.Lerp(m_HUDUnderLineColorInit.a, 0, alphaHuD);
            m_HUDUnderLineGUI0.color = cUI;
            m_HUDUnderLineGUI1.color = cUI;

            float a = Mathf.Lerp(1, 0, alphaHuD);
            Color c1 = m_RingCountLabelText.color;
            c1.a = a;
            m_RingCountLabelText.color = c1;
            c1 = m_RingCountTextInitColor;
            c1.a *= a;
            m_RingCountText.color = c1;

            if(null != m_RingPtText)
            {
                c1 = m_RingPtText.color;
                c1.a = a;
                m_RingPtText.color = c1;
            }

            // Colour is layered: game-over colour toward the initial colour by a2 (0 during the
            // warning), then toward orange by centre time, then toward the brake colour.
            Color c = Color.Lerp(m_GameOverColor, m_InitColor, a2);
            c = Color.Lerp(c, m_OnCenterColor, coefOnCenter);
            c = Color.Lerp(c, m_BrakeColor, m_BrakeColorCoef);

            c.a = m_InitColor.a;
            // Alpha combines the initial alpha, the warning pulse and the fade factor, then blends
            // to the brake alpha and is reduced by the yaw factor.
            c.a *= ampplitude * amp;
            c.a = Mathf.Lerp(c.a, m_BrakeColor.a, m_BrakeColorCoef);
            c.a *= camYawCoef;
            m_Material.color = c;
        }
    }
    #endregion

    #region Instructions and Debug
    /// <summary>
    /// Counters for one run, created anew in each Reset and exposed through GetStats.
    /// </summary>
    public class Stats
    {
        public int m_RingCount;
        public int m_JumpCount; // Jump count, hit pillar too
        public int m_PillarCount;
        public float m_TotTime;
        public float m_InAirTime;
        public float m_MaxSpeed; // On Ground
        public float m_TotDistance;
        /// <summary>
        /// Whole kilometres already recorded; Update compares it with the current distance / 1000.
        /// </summary>
        public float m_LastMileStone;
        /// <summary>
        /// One entry per 1000 units travelled, each holding the ring count at that point.
        /// </summary>
        public List<int> m_RingCountMileStone = new List<int>(256);

        public int m_LeftTouchCount;
        public int m_RightTouchCount;
        /// <summary>
        /// Longest single brake hold in seconds, not the total of all holds.
        /// </summary>
        public float m_BrakeTime;
    }

    #endregion
}
