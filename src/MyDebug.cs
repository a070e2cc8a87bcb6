/*
 * Provides static debugging helpers: an on-screen overlay with FPS and object counts, a pause
 * toggle, call-stack logging, a physics dump written to a file, and wire-cube lines. Update must
 * be called every frame from some behaviour: it counts frames and, on a D key release, cycles
 * ms_DebugDisplay. OnGUI turns the frame count into FPS about once a second. At level 1 it draws a
 * header line; at level 2 it adds a resource panel and the profiler output. A Conditional method's
 * calls compile only where the symbol is defined in the calling file. So this define keeps the
 * internal calls here (Update to HandleKeyboard to IncDebugDisplay), and callers in other files
 * need DEBUG_INFO or UNITY_EDITOR defined themselves.
 */
#define DEBUG_INFO	// PLEASE comment this line if you want release

using UnityEngine;

using System.IO;
using System;
using System.Diagnostics;


public class MyDebug
{
    /// <summary>
    /// 0 hides the overlay, 1 shows the header line, and 2 adds the resource panel.
    /// </summary>
    public static int ms_DebugDisplay = 0;
    /// <summary>
    /// Read only by SwitchDebugPause, which does nothing while this is false.
    /// </summary>
    public static bool ms_AllowSwitchDebugDisplay = true;
    public static bool ms_bDebugPause = false;
    public static bool ms_bEditMode = false;
    public static int ms_AssertCount = 0;
    public static int ms_LastLineAssert = 0;
    /// <summary>
    /// Makes DumpPhysic write the global physics header only on its first call.
    /// </summary>
    protected static bool ms_bFirstDumpPhysic = true;

    protected static long m_FpsStartTicks = 0;	// default 0 not 1 => in case of unknown error, almost all runs!
    protected static int m_FpsNbFrame = 0;
    /// <summary>
    /// Frames per second over the last window of at least 1000 ms; 0 until the first window ends.
    /// </summary>
    protected static float m_Fps = 0.0f;

    // DEBUG DISPLAY INFO
    public static float m_LastTimeResource = 0.0f;
    public static int m_TotResources = 0;
    public static int m_TotResourcesUsed = 0;
    public static int m_TotTextures = 0;
    public static int m_TotTexturesUsed = 0;
    public static int m_TotAudioClips = 0;
    public static int m_TotAudioClipsUsed = 0;
    public static int m_TotMeshes = 0;
    public static int m_TotMeshesUsed = 0;
    public static int m_TotMaterials = 0;
    public static int m_TotMaterialsUsed = 0;
    public static int m_TotGameObjects = 0;
    public static int m_TotGameObjectsUsed = 0;
    public static int m_TotComponents = 0;
    public static int m_TotComponentsUsed = 0;
    public static long m_GCMemory;

    public static float GetFps()
    {
        return m_Fps;
    }

    /// <summary>
    /// Returns true, meaning skip drawing, when the overlay is off or the current GUI event is not
    /// Repaint.
    /// </summary>
    public static bool IsIgnoreGUIEventForDraw()
    {
        if( ms_DebugDisplay == 0 )
            return true;

        if( Event.current.type != EventType.Repaint /*EventType.Used ignorer c'est aussi pour eviter les clics trop genants*/ )
            return true;

        return false;
    }

    [System.Diagnostics.Conditional( "DEBUG_INFO" )]
    public static void IncDebugDisplay()
    {
        // Cycles through the levels: 0, 1, 2, then back to 0.
        ms_DebugDisplay = ( ms_DebugDisplay + 1 ) % 3;
    }

    [System.Diagnostics.Conditional( "DEBUG_INFO" )]
    public static void SwitchDebugPause()
    {
        if( !ms_AllowSwitchDebugDisplay )
            return;

        // A timeScale of 0 freezes time-scaled updates. Unpausing sets timeScale to 1.0, not to
        // whatever scale was set before the pause.
        ms_bDebugPause = !ms_bDebugPause;
        if( ms_bDebugPause ) Time.timeScale = 0.0f;
        else Time.timeScale = 1.0f;
    }

    [System.Diagnostics.Conditional( "DEBUG_INFO" )]
    public static void HandleKeyboard()
    {
        if( Input.GetKeyUp( KeyCode.D ) )
            IncDebugDisplay();
    }

    [System.Diagnostics.Conditional( "DEBUG_INFO" )]
    public static void Update()
    {
        // Counted here and consumed by OnGUI's FPS window. This is a plain static method, so Unity
        // does not call it by itself.
        m_FpsNbFrame++;
        HandleKeyboard();
    }

    [System.Diagnostics.Conditional( "DEBUG_INFO" )]
    public static void Reset()
    {
        // Setting this to zero makes the next level-2 OnGUI refresh the object counts at once.
        m_LastTimeResource = 0.0f;
    }

    [System.Diagnostics.Conditional( "DEBUG_INFO" )]
    public static void OnGUI()
    {
        // Fps calcul
        long currentTicks = MyProfiler.GetTicks();
        float elapsedMs = MyProfiler.GetDelayMsSinceTicks( m_FpsStartTicks );
        // For example, 45 frames over 1500 ms gives 45 * 1000 / 1500 = 30 fps. The window then
        // restarts from the current ticks.
        if( elapsedMs >= 1000.0f )
        {
            m_Fps = m_FpsNbFrame * 1000.0f / elapsedMs;
            m_FpsStartTicks = currentTicks;
            m_FpsNbFrame = 0;
        }

        if( ms_DebugDisplay == 0 )
            return;

        // Delay is 1000 / fps milliseconds. While m_Fps is still 0, float division shows Infinity
        // rather than throwing.
        string info = string.Format( MyBuildVersion.Str + "    FPS:{0:F2}", m_Fps )
            + "    delay:" + ( 1000.0f / m_Fps ) + "ms";
        info = ms_DebugDisplay + " w:" + Screen.width + " h:" + Screen.height + " r:" + (float)Screen.width/(float)Screen.height + " " + info;
        GUILayout.Label( info );

        // Level 2 in debug display
        // About to change for release, just info for the moment
        if( ms_DebugDisplay < 2 )
            return;

        Rect DebugWindowRect = new Rect( 20, 300, 300, 20 );
        float DebugWindowDelta = 11;

        // The stored time is set 5 s ahead, and the refresh waits until Time.time passes that
        // value plus 5. So refreshes are 10 s apart: one at 3 s stores 8, and the next happens
        // after 13 s. The countdown label shows that same stored value plus 5, minus the current
        // time.
        if( Time.time > m_LastTimeResource + 5.0f || m_LastTimeResource == 0.0f /*first time*/ )
        {
            m_LastTimeResource = Time.time + 5.0f;

            // Each pair counts everything Unity has loaded, including assets and hidden objects,
            // against only the objects found in loaded scenes. The panel shows them as used /
            // total.
            m_TotResources = Resources.FindObjectsOfTypeAll( typeof( UnityEngine.Object ) ).Length;
            m_TotResourcesUsed = GameObject.FindObjectsOfType( typeof( UnityEngine.Object ) ).Length;
            m_TotTextures = Resources.FindObjectsOfTypeAll( typeof( UnityEngine.Texture ) ).Length;
            m_TotTexturesUsed = GameObject.FindObjectsOfType( typeof( UnityEngine.Texture ) ).Length;
            m_TotAudioClips = Resources.FindObjectsOfTypeAll( typeof( UnityEngine.AudioClip ) ).Length;
            m_TotAudioClipsUsed = GameObject.FindObjectsOfType( typeof( UnityEngine.AudioClip ) ).Length;
            m_TotMeshes = Resources.FindObjectsOfTypeAll( typeof( UnityEngine.Mesh ) ).Length;
            m_TotMeshesUsed = GameObject.FindObjectsOfType( typeof( UnityEngine.Mesh ) ).Length;
            m_TotMaterials = Resources.FindObjectsOfTypeAll( typeof( UnityEngine.Material ) ).Length;
            m_TotMaterialsUsed = GameObject.FindObjectsOfType( typeof( UnityEngine.Material ) ).Length;
            m_TotGameObjects = Resources.FindObjectsOfTypeAll( typeof( UnityEngine.GameObject ) ).Length;
            m_TotGameObjectsUsed = GameObject.FindObjectsOfType( typeof( UnityEngine.GameObject ) ).Length;
            m_TotComponents = Resources.FindObjectsOfTypeAll( typeof( UnityEngine.Component ) ).Length;
            m_TotComponentsUsed = GameObject.FindObjectsOfType( typeof( UnityEngine.Component ) ).Length;

            // False means the memory reading does not force a garbage collection first.
            m_GCMemory = System.GC.GetTotalMemory( false );
        }

        GUI.Label( DebugWindowRect, "Time:" + Time.time
               + " TimeScale:" + Time.timeScale
        );
        DebugWindowRect.y += DebugWindowDelta;

        GUI.Label( DebugWindowRect, ">>Next info update in "
            + ( m_LastTimeResource + 5.0f - Time.time ).ToString( "0.00" ) + "s"
        );

        DebugWindowRect.y += DebugWindowDelta;
        GUI.Label( DebugWindowRect, m_TotResourcesUsed + " / " + m_TotResources + " : Tot resources " );
        DebugWindowRect.y += DebugWindowDelta;
        GUI.Label( DebugWindowRect, m_TotTexturesUsed + " / " + m_TotTextures + " : Textures " );
        DebugWindowRect.y += DebugWindowDelta;
        GUI.Label( DebugWindowRect, m_TotAudioClipsUsed + " / " + m_TotAudioClips + " : AudioClips " );
        DebugWindowRect.y += DebugWindowDelta;
        GUI.Label( DebugWindowRect, m_TotMeshesUsed + " / " + m_TotMeshes + ": Meshes " );
        DebugWindowRect.y += DebugWindowDelta;
        GUI.Label( DebugWindowRect, m_TotMaterialsUsed + " / " + m_TotMaterials + " : Materials " );
        DebugWindowRect.y += DebugWindowDelta;
        GUI.Label( DebugWindowRect, m_TotGameObjectsUsed + " / " + m_TotGameObjects + " : GameObjects " );
        DebugWindowRect.y += DebugWindowDelta;
        GUI.Label( DebugWindowRect, m_TotComponentsUsed + " / " + m_TotComponents + " : Components " );
        DebugWindowRect.y += DebugWindowDelta;
        GUI.Label( DebugWindowRect, "GC memory used:" + m_GCMemory + " instant:" + System.GC.GetTotalMemory( false ) );
        DebugWindowRect.y += DebugWindowDelta;

        // The profiler is drawn only in the Repaint pass, not in layout or input passes.
        if( Event.current.type == EventType.Repaint )
        {
            MyProfiler.OnGUI();
        }
    }


    /// <summary>
    /// Builds the stack trace with file info starting from this method. The debug-build check sits
    /// inside the loop, so the trace is built even when nothing is logged.
    /// </summary>
    public static void LogCallStack()
    {
        StackTrace stackTrace = new StackTrace( true ); //get call stack
        for( int i = 0; i < stackTrace.FrameCount; i++ )
        {
            StackFrame stackFrame = stackTrace.GetFrame( i );   //get method calls (frames)

            if( UnityEngine.Debug.isDebugBuild )
            {
                UnityEngine.Debug.Log( "\t\tCallStack " + i + ": "
                + stackFrame.ToString() );
            }
        }
    }

    [Conditional( "UNITY_EDITOR" )]
    public static void Assert( bool comparison, string message )
    {
    }

    [Conditional( "UNITY_EDITOR" )]
    public static void DumpPhysic( MonoBehaviour bhv )
    {
        // Appends to a file with a relative path, which resolves against the process's working
        // directory.
        StreamWriter writer = new StreamWriter( "PhysicDumps.txt", true );

        if( ms_bFirstDumpPhysic )
        {
            writer.WriteLine( "===========================================================================" );
            writer.WriteLine( DateTime.Now.ToString() );

            writer.WriteLine( "Physics.bounceThreshold: " + Physics.bounceThreshold );
            writer.WriteLine( "Physics.solverIterationCount: " + Physics.solverIterationCount );
            writer.WriteLine( "Physics.sleepVelocity: " + Physics.sleepVelocity );
            writer.WriteLine( "Physics.sleepAngularVelocity: " + Physics.sleepAngularVelocity );
            writer.WriteLine( "Physics.penetrationPenaltyForce: " + Physics.penetrationPenaltyForce );
            writer.WriteLine( "Physics.minPenetrationForPenalty: " + Physics.minPenetrationForPenalty );
            writer.WriteLine( "Physics.maxAngularVelocity: " + Physics.maxAngularVelocity );
            writer.WriteLine( "Physics.gravity: " + Physics.gravity );
        }

        // Cleared after the first call, so the header is written only once per run, while each
        // call still adds a blank separator line.
        ms_bFirstDumpPhysic = false;
        writer.WriteLine( string.Empty );

        if( null != bhv )
        {
            // Includes bhv's own Transform as well as its descendants', so bhv's own GameObject is
            // dumped too.
            Transform[] infos = bhv.GetComponentsInChildren<Transform>();
            string space = string.Empty;

            writer.WriteLine( "MonoBehaviour " + bhv.name );
            space = "\t";

            for( int i = 0; i < infos.Length; ++i )
            {
                GameObject go = infos[ i ].gameObject;

                Rigidbody rb = go.rigidbody;
                writer.WriteLine( space + "GameObject " + go.name + " in layer " + LayerMask.LayerToName( go.layer ) );
                Collider col = go.collider;

                // Material and Rigidbody details are written only for objects that have a
                // collider; a Rigidbody without a collider is not written.
                if( null != col )
                {
                    PhysicMaterial pm = col.material;

                    writer.WriteLine( space + "Material.name: " + pm.name );
                    writer.WriteLine( space + "Material.bounceCombine: " + pm.bounceCombine );
                    writer.WriteLine( space + "Material.bounciness: " + pm.bounciness );
                    writer.WriteLine( space + "Material.dynamicFriction: " + pm.dynamicFriction );
                    writer.WriteLine( space + "Material.dynamicFriction2: " + pm.dynamicFriction2 );
                    writer.WriteLine( space + "Material.frictionCombine: " + pm.frictionCombine );
                    writer.WriteLine( space + "Material.frictionDirection: " + pm.frictionDirection );
                    writer.WriteLine( space + "Material.frictionDirection2: " + pm.frictionDirection2 );
                    writer.WriteLine( space + "Material.staticFriction: " + pm.staticFriction );
                    writer.WriteLine( space + "Material.staticFriction2: " + pm.staticFriction2 );

                    if( null != rb )
                    {
                        writer.WriteLine( space + "Rigidbody.name: " + rb.name );
                        writer.WriteLine( space + "Rigidbody.mass: " + rb.mass );
                        writer.WriteLine( space + "Rigidbody.useGravity: " + rb.useGravity );
                        writer.WriteLine( space + "Rigidbody.isKinematic: " + rb.isKinematic );
                        writer.WriteLine( space + "Rigidbody.drag: " + rb.drag );
                        writer.WriteLine( space + "Rigidbody.angularDrag: " + rb.angularDrag );
                        writer.WriteLine( space + "Rigidbody.constraints: " + rb.constraints );
                        writer.WriteLine( space + "RigidbodycollisionDetectionMode: " + rb.collisionDetectionMode );
                        writer.WriteLine( space + "Rigidbody.interpolation: " + rb.interpolation );
                    }
                }
            }
        }

        writer.Flush();
        writer.Close();
    }

    [Conditional( "UNITY_EDITOR" )]
    public static void DrawWireCubeMinMax( Vector3 min, Vector3 max, Color col )
    {
        Vector3 size = max - min;
        Vector3 center = min + ( max - min ) * 0.5f;
    }

    [Conditional( "UNITY_EDITOR" )]
    public static void DrawWireCube( Bounds bounds, Vector3 pos, Color col )
    {
    }

    [Conditional( "UNITY_EDITOR" )]
    public static void DrawWireCube( Vector3 c, Vector3 s )
    {
    }

    /// <summary>
    /// Draws the 12 edges of an axis-aligned box centred on c with full size s. The loop draws the
    /// bottom square at c.y - s.y/2, then negates s.y to draw the top square. After the second
    /// negation s.y is back to its original value, so the four vertical edges run from bottom to
    /// top. For example, with s = (2,2,2), the squares sit at c.y - 1 and c.y + 1.
    /// </summary>
    [Conditional( "UNITY_EDITOR" )]
    public static void DrawWireCube( Vector3 c, Vector3 s, Color col )
    {
        // up down
        for( int i = 0; i < 2; ++i )
        {
            UnityEngine.Debug.DrawLine( c + Vector3.left * s.x * 0.5f + Vector3.back * s.z * 0.5f + Vector3.down * s.y * 0.5f, c + Vector3.left * s.x * 0.5f + Vector3.forward * s.z * 0.5f + Vector3.down * s.y * 0.5f, col );
            UnityEngine.Debug.DrawLine( c + Vector3.left * s.x * 0.5f + Vector3.forward * s.z * 0.5f + Vector3.down * s.y * 0.5f, c + Vector3.right * s.x * 0.5f + Vector3.forward * s.z * 0.5f + Vector3.down * s.y * 0.5f, col );
            UnityEngine.Debug.DrawLine( c + Vector3.right * s.x * 0.5f + Vector3.forward * s.z * 0.5f + Vector3.down * s.y * 0.5f, c + Vector3.right * s.x * 0.5f + Vector3.back * s.z * 0.5f + Vector3.down * s.y * 0.5f, col );
            UnityEngine.Debug.DrawLine( c + Vector3.right * s.x * 0.5f + Vector3.back * s.z * 0.5f + Vector3.down * s.y * 0.5f, c + Vector3.left * s.x * 0.5f + Vector3.back * s.z * 0.5f + Vector3.down * s.y * 0.5f, col );
            s.y = -s.y;
        }

        // leftright
        UnityEngine.Debug.DrawLine( c + Vector3.left * s.x * 0.5f + Vector3.back * s.z * 0.5f + Vector3.down * s.y * 0.5f, c + Vector3.left * s.x * 0.5f + Vector3.back * s.z * 0.5f + Vector3.up * s.y * 0.5f, col );
        UnityEngine.Debug.DrawLine( c + Vector3.left * s.x * 0.5f + Vector3.forward * s.z * 0.5f + Vector3.down * s.y * 0.5f, c + Vector3.left * s.x * 0.5f + Vector3.forward * s.z * 0.5f + Vector3.up * s.y * 0.5f, col );
        UnityEngine.Debug.DrawLine( c + Vector3.right * s.x * 0.5f + Vector3.forward * s.z * 0.5f + Vector3.down * s.y * 0.5f, c + Vector3.right * s.x * 0.5f + Vector3.forward * s.z * 0.5f + Vector3.up * s.y * 0.5f, col );
        UnityEngine.Debug.DrawLine( c + Vector3.right * s.x * 0.5f + Vector3.back * s.z * 0.5f + Vector3.down * s.y * 0.5f, c + Vector3.right * s.x * 0.5f + Vector3.back * s.z * 0.5f + Vector3.up * s.y * 0.5f, col );
    }

}
