/*
 * The first Awake builds one static mesh from this object's mesh: vertices are recoloured and
 * reshaped, then split into mc_NbFin blocks turned about Z. Every Fan then shares it for rendering
 * and collision. Update spins the object about m_AxisZ at a rate set by m_RotSpeed, on top of
 * m_Rot.
 */
using UnityEngine;

public class Fan : MonoBehaviourInPool {
#region members
    private const int mc_NbFin = 3;
    public const float mc_ShrinkY = 10.0f;
    public Color m_Color0;
    public Color m_Color1;
	static Mesh ms_Mesh = null;
    [System.NonSerialized][UnityEngine.HideInInspector]public Quaternion m_Rot;
    [System.NonSerialized][UnityEngine.HideInInspector]public Vector3 m_AxisZ;
    [System.NonSerialized][UnityEngine.HideInInspector]public float m_RotSpeed;
    #endregion
    #region methods
	static bool ms_bMeshCollider = false;

	void	Awake()
    {
		var mf = GetComponent<MeshFilter>();
		// Only the first instance's m_Color0 and m_Color1 reach the shared mesh.
		if( null == ms_Mesh )
		{
			var mgb = new MeshGenerationBuffer(mf.mesh, mc_NbFin);
			mgb.AllocatColors(true);
			mgb.FillColors(m_Color0);
			var normals = mgb.m_Normals;
			mgb.m_UVs = null;
			for(int i = 0; i < mgb.m_FirstVertex;i++)
			{
				if( mgb.m_vertices[i].z < 0.0f )
					mgb.m_vertices[i].x *= 0.8f;
				if( mgb.m_vertices[i].y < 0.0f )
				{
					mgb.m_vertices[i].y = -mc_ShrinkY;
					mgb.m_vertices[i].x *= 5.0f;
				}
				else
				{
					mgb.m_vertices[i].y = 0.0f;
				}
				// Uses the source normals: vertices whose normal points mostly along X or Y get
				// m_Color1, the rest keep m_Color0.
				if( Mathf.Abs(normals[i].y) > 0.5f || Mathf.Abs(normals[i].x) > 0.5f )
					mgb.m_colors[i] = m_Color1;
			}
			// Blocks of m_FirstVertex / 3 vertices are turned by 0, 120 and 240 degrees.
			int vnb = mgb.m_FirstVertex / mc_NbFin;
			int start = 0;
			for( int i = 0; i < mc_NbFin; ++i )
			{
				
				Quaternion quat = Quaternion.AngleAxis(i * 360.0f / mc_NbFin, Vector3.forward);
				Matrix4x4 trs = Matrix4x4.TRS(Vector3.zero, quat, Vector3.one);
				int end = start + vnb;
				for (int j = start; j < end; j++ ) {
					mgb.m_vertices[j] = trs.MultiplyPoint3x4(mgb.m_vertices[j]);
				}
				start += vnb;
			}
            ms_Mesh = mgb.CopyInMesh(null, true);
            ms_Mesh.RecalculateNormals();
            ms_Mesh.Optimize();
		}
		mf.sharedMesh = ms_Mesh;
		GetComponent<MeshCollider>().sharedMesh = ms_Mesh;
    }

    void    Update()
    {
		transform.localRotation = Quaternion.AngleAxis(Time.time * m_RotSpeed * 23.0f, m_AxisZ) * m_Rot;
    }
    #endregion methods
}
