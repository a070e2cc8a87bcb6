/*
 * Drives a chase camera that follows the Ball each LateUpdate. It sits behind and above the ball
 * along a smoothed travel direction and a smoothed up vector, then adds shake, vertical
 * oscillation, roll and yaw. It also owns the ScreenFade, which it draws from OnGUI, and a static
 * instance that Awake sets and OnDestroy clears. Awake saves the start pose that Reset restores,
 * and Start records the base field of view that zooming toward m_FieldOfViewOnCenter is measured
 * from. StartShake, StartVibra and StartOscillation stamp start times from which LateUpdate fades
 * each effect out.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Main/MainCamera")]
public class MainCamera : MonoBehaviour
{
    public static bool isScreenshotFakeCamera()
    {
        return false;
    }

    protected Vector2 startTouchPos
    {
        get;
        set;
    }

    protected Vector3 posAtTouchDown
    {
        get;
        set;
    }

    public bool ignoreDrag
    {
        get;
        set;
    }

    public bool isDragging
    {
        get;
        set;
    }

    /// <summary>
    /// Squared distance from the camera's stored world position, which avoids a square root when
    /// comparing distances.
    /// </summary>
    public float CpuSqrDistance( Vector3 pos )
    {
        return Vector3.SqrMagnitude( pos - m_WorldPos );
    }

    public int fingerId
    {
        get;
        set;
    }


    public void OnGUI()
    {
        // Returns early until Awake has created the fade.
        if ( m_Fade == null )
            return;

        m_Fade.OnGUI( this );
        m_Fade.OnPostRender();

        if ( Debug.isDebugBuild && MyDebug.ms_DebugDisplay > 0 )
        {
           GUILayout.Label( "\n\n\n\n\n\n\n\n\n" + "Camera Twist:"  + m_Twist.ToString( "00.00" ) +  
                                                        " Roll:"  + m_Roll .ToString( "00.00" ) +
                                         "(Dst" + m_DstRoll.ToString( "00.00" ) + ")"   +
                                                        " Yaw:"   + m_Yaw  .ToString( "00.00" ) );
        }
    }

    void OnDestroy()
    {
        if ( Debug.isDebugBuild )
            Debug.Log("Camera OnDestroy");
        // Clears the static reference only if it still points here, so a newer camera that already
        // replaced it keeps its place.
        if ( instance == this )
            instance = null;
    }

    void Awake()
    {
        if ( Debug.isDebugBuild )
            Debug.Log("Camera AWake");
        
        instance         = this;
        m_Fade           = new ScreenFade();
        m_Fade.Awake();
        // The fade receives the inspector-assigned material and texture after its own Awake has
        // run.
        m_Fade.m_FadeMaterial = m_FadeMaterial;
        m_Fade.m_FadeTexture = m_FadeTexture;
        
        fingerId    = -1;
        ignoreDrag  = false;
        // This pose is what Reset puts the camera back to.
        m_PosAtInit = transform.position;
        m_RotAtInit = transform.rotation;
        
        // Requires a child named Plane with a MeshFilter; its mesh is replaced by the generated
        // background grid.
        MeshFilter mf = transform.Find("Plane").GetComponent<MeshFilter>( );
        mf.mesh       = MainCameraBkg.CreatePlaneMesh( );  
    }

    void Start()
    {
        if ( Debug.isDebugBuild )
            Debug.Log("Camera Start");
        
        if ( null != Main.instance )
        {
            Main.instance.OnMainCameraStart();
        }
        
        m_WorldPos      = transform.position;
        // m_FieldOfViewInit is the base that LateUpdate zooms away from and back toward.
        m_FieldOfViewCurrent = m_FieldOfViewInit = camera.fieldOfView;
    }
    
    public void Reset()
    {
        // m_ResetTime starts the two-second intro blend in LateUpdate, during which the camera
        // sits closer and turns more slowly.
        m_ResetTime = Time.time;

        camera.fieldOfView = m_FieldOfViewInit;
        transform.position = m_PosAtInit;
        transform.rotation = m_RotAtInit;
        m_ScrollThisFrame = Vector3.zero;
        
        m_InAirShakeCoef = 0f;
        
        // The first follow direction is the diagonal between right and down, which the slerp in
        // LateUpdate turns toward the ball's direction.
        m_LastDir = (Vector3.right + Vector3.down).normalized; 
        m_LastUp = Vector3.up;
        m_SpeedDir = Vector3.zero;
        
        m_Roll = 0f;
        m_DstRoll = 0f;
        m_Twist = 0f;
        m_Yaw = 0f;
        
        m_GotoFromTime = 0f;
        
        m_LastBallVelocity = Vector3.zero;
        m_TwistStartTime = 0f;
        
        m_ContinousSameDX = 0f;
    }
    
    public void StartShake()
    {
        m_StartShakeTime = Time.time;
    }
    
    public void SetInAirShakeCoef( float c )
    {
        // Clamped to 0..1; LateUpdate uses it as the radius of random look-at jitter.
        m_InAirShakeCoef = Mathf.Clamp01( c );
    }
    
    public float GetInAirShakeCoef()
    {
        return m_InAirShakeCoef;
    }
    
    public void StartVibra( float scale )
    {
        // scale is the radius of the random position jitter at its start, and the jitter fades
        // linearly to zero over 0.25 seconds.
        m_StartVibraTime = Time.time;
        m_VibraScale = scale;
    }
    
    public float GetStartVibraTime()
    {
        return m_StartVibraTime;
    }
    
    public void StartOscillation( float scale )
    {
        // A vertical wobble of 3.5 cycles per second with amplitude 0.3 times scale, fading out
        // over about 0.77 seconds (1/1.3) and applied only while the ball is on the ground.
        m_StartOscTime = Time.time;
        m_OscScale = scale;
    }

    public float GetYawResultCoef()
    {
        return m_YawResultCoef;
    }

    void LateUpdate( )
    {
        // The camera stays still while the exit menu is open or gameplay is not running.
        if ( ExitScreen.IsEnable( ) )
            return;
        
        if ( !Game.instance.IsGamePlayRunning() )
            return;
        
        Ball ball = Ball.instance;
               
        m_LastBallVelocity = ball.rigidbody.velocity;

        float additionalDist = 0f;

        // When the ball cannot be followed, the camera drifts along its last direction, which
        // shrinks by 0.96 per rTime unit, at a speed scaled by ball speed over Ball.mc_RefSpeed.
        // m_GotoFrom is restamped each such frame, so following later resumes with a blend from
        // this point.
        if ( !ball.CanCameraFollow() )
        {
	        m_LastDir *= Mathf.Pow( 0.96f, MainBase.rTime );
	        m_WorldPos += m_LastDir * MainBase.rTime * m_LastBallVelocity.magnitude / Ball.mc_RefSpeed;
            transform.position = m_WorldPos;
            m_GotoFrom = m_WorldPos;
            m_GotoFromTime = Time.time;

            return;
        }

        float onCenterTime = Time.time - ball.GetStartOnCenterTime();
        
        float targetFieldOfView = m_FieldOfViewInit;
        float toFieldOfViewCoef = 0.1f;
        
        // An on-center stamp within the last tenth of a second aims the field of view at
        // m_FieldOfViewOnCenter and moves it five times faster (0.5 instead of 0.1).
        if ( onCenterTime <= 0.1f )
        {
            if ( m_OnCenterBeginTime <= 0f )
                m_OnCenterBeginTime = Time.time;
            toFieldOfViewCoef = 0.5f;
            targetFieldOfView = m_FieldOfViewOnCenter;
        }
        else
        {
            m_OnCenterBeginTime = 0f;   
        }


        m_FieldOfViewCurrent = Mathf.Lerp( m_FieldOfViewCurrent, targetFieldOfView, MainBase.rTime * toFieldOfViewCoef );
        camera.fieldOfView = m_FieldOfViewCurrent;
        
        transform.position += m_ScrollThisFrame;
        m_ScrollThisFrame = Vector3.zero;
        
        Vector3 ballPos = ball.transform.position;
        Vector3 lookAtPos = ballPos;

        Vector3 dir = ball.GetDir( ); 
        
        float depthSoftCoef = 0.1f;
        
        {
            // Intro blend over two seconds after Reset. At t=0 direction smoothing is 0.01 and the
            // camera sits 4.6 units closer. At t=0.5, depthSoftCoef is lerp(0.01,0.1,0.25)=0.0325
            // and additionalDist is about -4.6*(1-0.5^0.3), or -0.86.
            float t = (Time.time - m_ResetTime) / 2f;
            if ( t < 1f )
            {
                depthSoftCoef = Mathf.Lerp( 0.01f, 0.1f, Mathf.Pow(t, 2f) );
                additionalDist = Mathf.Lerp( -4.6f, 0f, Mathf.Pow(t, 0.3f) );
            }
        }
       
        
        m_SpeedDir += dir - m_LastDir;
        m_SpeedDir *= Mathf.Pow( 0.95f, MainBase.rTime );
       
        // Each frame the direction slerps toward the ball's by depthSoftCoef*rTime, so sharp turns
        // of the ball reach the camera gradually.
        dir = Vector3.Slerp( m_LastDir, dir.normalized, depthSoftCoef * MainBase.rTime ).normalized;

        float extraLookAtHeight = 0f;
        float extraCamHeight    = 0f;
        
        if ( Road.isShapeIcon( ) )
        {
            extraCamHeight = extraLookAtHeight = m_IconExtraH;
        }

        // Jitter of radius 0.02 that fades quadratically to zero over 0.5 seconds after
        // StartShake.
        Vector3 shakeDelta = 0.02f * UnityEngine.Random.onUnitSphere
                                   * (1f - Mathf.Clamp01( Mathf.Pow( (Time.time - m_StartShakeTime) / 0.5f, 2f ) )); 


        shakeDelta += m_VibraScale * Random.onUnitSphere
                           *  (1f - Mathf.Clamp01( (Time.time - m_StartVibraTime) * 4f ) );

        
        // curCoef is 0 at the base field of view and 1 at the on-center one. It is then scaled to
        // 30% at rest, rising to its full value at speed 84. For example, halfway in field of view
        // at speed 42 gives lerp(0.15,0.5,0.5)=0.325. Mathf.Lerp clamps t, so any speed above 84
        // gives the full value.
        float curCoef  = ( m_FieldOfViewCurrent - m_FieldOfViewInit) / ( m_FieldOfViewOnCenter - m_FieldOfViewInit );
        curCoef = Mathf.Lerp( curCoef * 0.3f, curCoef, ball.rigidbody.velocity.magnitude / 84f );


        float fDistBallToCam = mc_DistBallMax; 
        // curCoef 0 gives distance 2.3 and height 1.3; curCoef 1 gives 1.9 and 0.7, pulling the
        // camera closer and lower as it zooms.
        fDistBallToCam = Mathf.Lerp( mc_DistBallMax, mc_DistBallMin, curCoef );
        fDistBallToCam += additionalDist;


        float fHeightToBall = mc_HeightToBallMax;
        fHeightToBall      = Mathf.Lerp( mc_HeightToBallMax, mc_HeightToBallMin, curCoef );
        
        if ( Ball.instance.IsOnGround( ) )
        {
            float wave = Mathf.Cos( (m_StartOscTime - Time.time) * Mathf.PI * 2f * 3.5f  )
                            * (1f - Mathf.Clamp01( (Time.time - m_StartOscTime) * 1.3f) );
            wave *= 0.3f * m_OscScale;
            extraCamHeight += wave;
        }
        
        Vector3 up = Vector3.up;
        float upWeight = 1f;     
        {
            upWeight = 1f ;
        }

        float upCoef = 0.1f;

        {
	        // Up follows the collided section's normal while grounded, and world up at a slower
	        // rate (0.02 vs 0.1) while airborne. It is stored for the next frame's slerp.
	        up = ball.GetCollideSectionNormal();
	        if ( !Ball.instance.IsOnGround() )
	        {
	            up = Vector3.up;
	            upCoef = 0.02f;
	        }
	        up = Vector3.Slerp( m_LastUp, up, MainBase.rTime * upCoef );
	        up.Normalize();
	        m_LastUp = up;
        }
        

        // dis is the sideways axis. After negation, dir2 is the travel direction flattened against
        // up, so -dir2 places the camera behind the ball.
        Vector3 dis = Vector3.Cross( up, dir ).normalized;
        Vector3 dir2 = Vector3.Cross( up, dis ).normalized;
        
        dir2 = -dir2;

        Vector3 to = -dir2 * fDistBallToCam * upWeight
                         + up * (fHeightToBall + extraCamHeight); 

        // yaw
        to = Quaternion.AngleAxis( -m_Twist, up ) * to; 
        
        
        float extraYawCoef = 0f;

        // Turns the offset about the sideways axis, swinging the camera up or down around the ball
        // by m_Yaw degrees.
        to = Quaternion.AngleAxis( m_Yaw + extraYawCoef, dis ) * to;
        
        Vector3 extraShake = Random.onUnitSphere * m_InAirShakeCoef;
        
        transform.position = ballPos + to + shakeDelta;
        
        // For a third of a second after following resumes, the position is blended from
        // m_GotoFrom, starting 40% of the way to the target. For example, at 0.1 seconds
        // interpTime is 0.3 and the weight is 0.58.
        float interpTime = (Time.time - m_GotoFromTime) * 3f;
        if ( interpTime >= 0f && interpTime < 1f )
        {
            transform.position = Vector3.Lerp( m_GotoFrom, transform.position, Mathf.Lerp(0.4f, 1f, interpTime) );
        }
        
        transform.LookAt( ballPos + up * (mc_LookHeightToBall + extraLookAtHeight)
                                       + extraShake ,
                        up );

        // roll
        {
            // m_ContinousSameDX counts seconds of unbroken sideways input and resets on any frame
            // where dx is exactly zero; the roll below uses it.
            float dx = ball.GetLastDX();
            if ( dx != 0f) m_ContinousSameDX += Time.deltaTime;
            else m_ContinousSameDX = 0f;
        }
        
        // twist
        {
            float maxTwist = ball.IsOnGround() ? 3f : 6f;
            bool bStoped = false;
            float dx = Ball.instance.GetLastDX();
            bool bMovingSideways = Mathf.Abs( dx ) > 0.01f;
            
            if ( !bMovingSideways || bStoped )
            {
                m_Twist = Mathf.Lerp( m_Twist, 0f, 0.03f * MainBase.rTime );
                if ( !bMovingSideways ) m_TwistStartTime = 0f;
            }
            else
            {

                m_Twist = Mathf.Clamp( m_Twist - ball.GetLastDX() * MainBase.rTime * 0.3f, -maxTwist, maxTwist );

                if ( m_TwistStartTime <= 0f )
                    m_TwistStartTime = Time.time;
            }
            
            if ( Mathf.Abs( m_Twist ) < 0.1f )
            {
                m_Twist = 0f;
            }
            
            // force hide
            m_Twist = 0f;
        }
        
        // roll
        {
            float dx = ball.GetLastDX();
            float maxRoll = ball.IsOnGround() ? 20f : 30f;
            float maxT = ball.IsOnGround() ? 1f : 0.40f;
            
            if ( Mathf.Abs( dx ) <= 0.01f )
            {
                m_Roll = Mathf.Lerp( m_Roll, 0f, 0.03f * MainBase.rTime );
            }
            else
            {    
                // The roll rate falls from maxT toward 0.1 as sideways input lasts, reaching 0.1
                // after one second. Grounded roll is limited to 20 degrees and airborne roll to
                // 30.
                m_Roll = Mathf.Clamp( m_Roll - dx * Mathf.Lerp( maxT, 0.1f, m_ContinousSameDX ) * MainBase.rTime, -maxRoll, maxRoll ); 
            }
            
            if ( Mathf.Abs( m_Roll ) < 0.1f )
            {
                m_Roll = 0f;
            }
        }
        
        {
            Vector3 rollAxis = Vector3.forward;
            
            // Roll is applied after LookAt, about the camera's local forward axis, so it tilts the
            // view without moving the camera.
            transform.rotation *= Quaternion.AngleAxis( m_Roll, rollAxis );
        }
        
        // yaw
        {
            Vector3 vel = m_LastBallVelocity.normalized;
            float maxYaw = 25f;
            float yawDumpCoef = 0.02f;
            
            // Grounded, vertical velocity is zeroed, so yaw eases back to 0 at rate 0.2.
            if ( ball.IsOnGround() )
            {
                vel.y = 0f;
                yawDumpCoef = 0.2f;
            }
            
            // Airborne, downward velocity pulls yaw toward 25 degrees. Upward velocity leaves yaw
            // unchanged, because Mathf.Lerp clamps the negative t to zero.
            if ( Mathf.Abs( vel.y ) <= 0.01f )
            {
                m_Yaw = Mathf.Lerp( m_Yaw, 0f, yawDumpCoef * MainBase.rTime );
            }
            else
            {
                m_Yaw = Mathf.Lerp( m_Yaw, maxYaw, -vel.y * MainBase.rTime * 0.05f );
            }
            
            if ( Mathf.Abs( m_Yaw ) < 0.1f )
            {
                m_Yaw = 0f;
            }
        }
        
        m_YawResultCoef = 0f;   
        
        // Direction and position are kept for next frame's slerp and for the drift path used when
        // the ball cannot be followed.
        m_LastDir = dir;
        
        
        m_WorldPos = transform.position;
    }

    public void OnPostRender()
    {
    }
    
    public static MainCamera instance;

    public Color m_FadeColor = Color.black;
    public Color m_FadeColorExtra = Color.white;
    public ScreenFade m_Fade;
    public Texture m_FadeTexture;
    public Material m_FadeMaterial;
    
    public const float mc_IntroDelayReset = 2f;
    
    // Cam dist to ball
    public const float mc_DistBallMin = 1.9f;
    public const float mc_DistBallMax = 2.3f;
    
    // Cam Height to ball
    public const float mc_HeightToBallMax = 1.3f;
    public const float mc_HeightToBallMin = 0.7f;
    
    // Cam look height from ball
	public const float mc_LookHeightToBall = 0.3f;
	
    public float m_FieldOfViewOnCenter = 60f;

    /// <summary>
    /// Added once in the next LateUpdate and then cleared; not serialized, so it never persists in
    /// the scene.
    /// </summary>
    [System.NonSerialized]
    [HideInInspector]
    public Vector3   m_ScrollThisFrame;
    
    float   m_FieldOfViewInit;
    float	m_FieldOfViewCurrent;
    
    Vector3 m_LastDir = Vector3.forward;
    Vector3 m_WorldPos;
    
    Vector3 m_PosAtInit;
    Quaternion m_RotAtInit;
    
    bool m_bFingerZooming;
    Vector3 m_FingerZoom0;
    Vector3 m_FingerZoom1;
    
    float m_ResetTime;
    float m_StartShakeTime;
    float m_InAirShakeCoef;
    
    float m_VibraScale;
    float m_StartVibraTime;
    
    float m_OscScale;
    float m_StartOscTime;

    
    /// <summary>
    /// Extra height for both the camera and its look-at point while Road.isShapeIcon() is true.
    /// </summary>
    public float m_IconExtraH = 4f;   
    
    float m_Roll;           // degree
    float m_DstRoll;
    float m_Twist;          // degree
    float m_Yaw;            // By Ball Slope corner    
    
    Vector3 m_SpeedDir = Vector3.zero;
    
    Vector3 m_LastUp = Vector3.up;
    
    float m_YawResultCoef;
    
    Vector3 m_LastBallVelocity;

    Vector3 m_GotoFrom;
    float m_GotoFromTime;
    
    float m_TwistStartTime;
    
    float m_ContinousSameDX;
    float m_OnCenterBeginTime;
}
