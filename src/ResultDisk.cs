/*
 * Draws a ring gauge that fills clockwise from the top to show a ratio. Start builds a background
 * ring mesh and a result ring mesh with the same shape, and Reset sets the target ratio and
 * restarts the fill. Each Update hides the result vertices past the animated fraction and writes
 * the percentage to the attached GUIText. It then draws both meshes at the transform's viewport
 * position, 10 units from the camera.
 */
using UnityEngine;

public class ResultDisk : MonoBehaviour
{
	/// <summary>
	/// The fill takes 2*ratio seconds, so it always advances at the same speed: a full ring takes 2
	/// s.
	/// </summary>
	const float m_AnimDelay = 2f;

	public int		m_NbSeg		= 32;
	public float	m_Radius	= 0.5f;
	public float	m_InnerRadius	= 0.4f;
	public Color	m_Color;
	public Color	m_ResultColor;
	public Material	m_Material;
	
	Mesh	m_BkgMesh;
	Mesh	m_ResultMesh;

	float	m_ResetTime;
	float	m_Ratio = 0.5f;

	GUIText	m_GUIText;

	void	Start ()
	{
		m_BkgMesh	= CreateMesh( false );
		m_ResultMesh= CreateMesh( true );
		
		m_GUIText	= GetComponent<GUIText>();
	}
	
	public void Reset( float ratio )
	{
		m_Ratio = ratio;
		m_ResetTime = Time.time;
	}
	
	public Mesh CreateMesh( bool bResult )
	{
		// Builds m_NbSeg+1 outer and inner vertex pairs, with the last pair repeating the first
		// angle to close the ring. Every pair after the first adds two triangles; for example, 32
		// segments give 66 points and 64 triangles.
		float fDeltaAngle_Ratio_2PI = 1f / m_NbSeg;
				
		int nCircleSegments = m_NbSeg;
		MeshGenerationBuffer	mb = new MeshGenerationBuffer();
		int nNbTriangles = ( nCircleSegments+1 )*3*2;
		int nNbPoints = ( nCircleSegments+1 )*2;
		mb.Prepare(nNbPoints, nNbTriangles, false, true, true, false);
		
		Color c = m_Color;
		if ( bResult )
		{
			c = m_ResultColor;
		}
	
		int nNbCirclePoints = nCircleSegments+1;
		int start = 0;
		float fRadius = m_Radius;
		float fInnerRadius = m_InnerRadius;

        for(int i=0;i<nNbCirclePoints;++i)
		{

			if ( i > 0 )
			{			
				mb.AddTriangle( start+i*2-2, start+i*2-1, start+i*2+1 );

				mb.AddTriangle( start+i*2-2, start+i*2+1, start+i*2 );
			}
			
			// The angle starts at π/2 (the top) and decreases, so pairs run clockwise. Pair i has
			// its outer vertex at index 2i and its inner vertex at 2i+1.
			float fangle = Mathf.PI*0.5f - i*fDeltaAngle_Ratio_2PI*Mathf.PI*2f;
			
			Vector3 circlePoint = Vector3.right * Mathf.Cos( fangle );
			circlePoint += Vector3.up * Mathf.Sin( fangle );
			
			mb.AddPoint_Strict( circlePoint * fRadius );
			
			mb.AddPreviousColor( c );
			mb.AddPoint_Strict( circlePoint * fInnerRadius );
			mb.AddPreviousColor( c );
		}
		
		Mesh mesh = mb.CopyInMesh( null, true );
		
		if ( bResult )
			mesh.MarkDynamic();
		
		
		return mesh;
	}
	
	void Update()
	{
		if ( null == m_ResultMesh )
		{
			return;
		}
		
		
		Color32[] colors = m_ResultMesh.colors32;

		
        float fAnimateRatio = 0f;
		if ( m_Ratio > 0f )
		{
			// A ratio of 0 skips the division by zero and leaves the gauge empty at 0%.
			fAnimateRatio = Mathf.Clamp01( ( Time.time - m_ResetTime ) / (m_AnimDelay*m_Ratio) );
		}
		
		float fTrueRatio = m_Ratio*fAnimateRatio;
		
		m_GUIText.text = "<b>" + (fTrueRatio*100f).ToString( ".0" ) + "</b>%";

		Color32 c32_shown = m_ResultColor;

		// Vertices are revealed in whole pairs from the top. For example, 66 colors at a ratio of
		// 0.25 give round(8.25)*2 = 16 visible vertices.
		int nResultCount = Mathf.RoundToInt(fTrueRatio * (colors.Length/2) )*2;

		for ( int i = 0; i < colors.Length; ++i )
		{
			if ( i >= nResultCount )
			{
				colors[i].a = 0;
			}
			else
			{
				colors[i].a = c32_shown.a;
			}
		}
		
		m_ResultMesh.colors32 = colors;


        Vector3 vDrawPos = transform.position;
        // The transform's x and y are used as viewport coordinates, and z places the gauge 10
        // units in front of the camera.
        vDrawPos.z = 10f;
        vDrawPos = MainCamera.instance.camera.ViewportToWorldPoint( vDrawPos );

        Matrix4x4 mat = Matrix4x4.TRS( vDrawPos, Quaternion.identity, transform.localScale ); 
		Graphics.DrawMesh( m_BkgMesh, mat, m_Material, gameObject.layer);
		Graphics.DrawMesh( m_ResultMesh, mat, m_Material, gameObject.layer);
	}
}
