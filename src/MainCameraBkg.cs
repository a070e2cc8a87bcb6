/*
 * Builds the flat grid mesh for the camera's background plane and turns fog off only while this
 * camera renders. OnPreRender saves RenderSettings.fog and OnPostRender restores it. The grid has
 * 17 vertices per row at 0.625 spacing around the origin, with rows trimmed at both ends on
 * screens wider than tall.
 */
using UnityEngine;

public class MainCameraBkg : MonoBehaviour 
{
    bool m_bBakFog;

    void OnPreRender()
    {
        m_bBakFog = RenderSettings.fog;
        RenderSettings.fog = false;
    }

    void OnPostRender()
    {
        RenderSettings.fog = m_bBakFog;
    }

    public static Mesh CreatePlaneMesh()
    {
        MeshGenerationBuffer mgb = new MeshGenerationBuffer();

        // Room for the full grid: 17*17 vertices and 16*16 quads of two triangles with three
        // indices each, 1536.
        int nPrepareVertexCount = 289;
        int nPrepareTriangleCount = 1536;
        
        mgb.Prepare( nPrepareVertexCount, nPrepareTriangleCount, false, false, true, false);

        int begin = 0;
        int end = 16;
        // For a 16:9 landscape screen h is 0.5625 and addBegin is floor(3.5)=3, so rows 3 to 13
        // are kept. On portrait screens h clamps to 1 and all 17 rows remain.
        float h = Mathf.Clamp01( (float)Screen.height / (float)Screen.width );
        int addBegin = Mathf.FloorToInt( (1f - h ) * 16f * 0.5f );
        begin += addBegin;
        end -= addBegin;
        
        for ( int i = begin; i <= end; ++ i )
        {
            Vector2 uv;
            uv.y = i / 16f;
            
            Vector3 p;
            p.y = 0f;
            
            p.z = i - 8;
            
            for ( int j = 0; j <= 16; ++ j )
            {
                uv.x = j / 16f;
                p.x = j - 8;
                
                mgb.AddPoint_Strict( p * 0.625f );
                
                mgb.AddPreviousUV( uv );
                
                // From the second kept row on, each vertex after the first in its row closes a
                // quad with its left neighbour and the two vertices 17 back, in the previous row.
                if ( j > 0 && i > begin )
                {
                    int begNewLine = mgb.GetVertexCount() - 1;
                    mgb.AddTriangle( begNewLine -1, begNewLine, begNewLine - 1 - 17 );
                    mgb.AddTriangle( begNewLine, begNewLine - 17, begNewLine - 1 - 17 );
                }
            }
        }

        Mesh ret = mgb.CopyInMesh( null, true );
        ret.Optimize( );
        return ret;
    }
    
    void Start( )
    {
        MeshFilter mf = transform.Find( "Plane" ).GetComponent<MeshFilter>( );
        mf.mesh       = CreatePlaneMesh( );  
    }
}
