/*
 * Pools Ring objects and keeps two static flat saw-toothed ring meshes, one detailed and one
 * low-detail. Every frame it draws each active Ring with Graphics.DrawMesh, spun about its own
 * axis, and switches to the low-detail mesh when the ring is far from the camera. Both meshes must
 * be created through CreateSawCircleMesh before any Ring updates. Update only reads the placement
 * fields, so the caller must fill them.
 */
using System;
using UnityEngine;


public class RingPool : MonoBehaviourPool<Ring>
{
    public RingPool() : base(64, "Ring", "/Root/#[Instancied]")
    {
    }
};


public class Ring : MonoBehaviourInPool
{
    public Material m_Material;
    public const float ms_MaxCircleRadius = 10.0f;
    public const float mc_refInitRadius = 15.0f;
    public const float mc_RadiusInitCoef = 0.666666667f;
    [NonSerialized]			[HideInInspector]	public Vector3 m_Pos;
    [NonSerialized]			[HideInInspector]	public Quaternion m_Rot;
    [NonSerialized]			[HideInInspector]	public Vector3 m_Scale;
    [NonSerialized]			[HideInInspector]	public Vector3 m_AxisZ;
    [NonSerialized]			[HideInInspector]	public Vector3 m_AxisX;
    [NonSerialized]			[HideInInspector]	public Matrix4x4 m_WorldToLocal;
    [NonSerialized]			[HideInInspector]	public float m_Radius;
    [NonSerialized]			[HideInInspector]	public bool m_bDone = false;
    [NonSerialized]			[HideInInspector]	public float m_ToBallStartTime = 0.0f;
    [NonSerialized]			[HideInInspector]	public int m_AnimIndex = 0;
    float m_RotSpeed;

    static private Mesh ms_SawCircleMesh = null;
    static private Mesh ms_SawCircleMeshLOD = null;
	
	static public Mesh GetSawCircleMesh(bool bLod)
	{
		return bLod ? ms_SawCircleMeshLOD : ms_SawCircleMesh;
	}
	
	static public Mesh CreateSawCircleMesh(bool bLod)
	{
		
		float fRadius = ms_MaxCircleRadius;
		
		// The detailed mesh is a 64-point band plus an outer layer of teeth; the LOD mesh is a
		// single 16-point band.
		int nLayerCount = bLod ? 1 : 2;
		
		int iPointNb = bLod ? 16 : 64;
		
		MeshGenerationBuffer mGB = new MeshGenerationBuffer();
		int iTriNb = (iPointNb + 1) * 3 * 2 *nLayerCount;
		int iVertNb = (iPointNb + 1) * 2 *nLayerCount;
		mGB.Prepare(iVertNb, iTriNb, false, false, false, false);
		
		{
			int i;
			int iPointNbPlus1 = iPointNb + 1;
			for (i = 0; i < nLayerCount; i++)
			{
				int iFirstVertexOffset = 0;
				
				{

					float fRadius1 = fRadius;
					// Layer 0 spans radius 9.33 to 10; layer 1 spans 10.33 to 10.67, leaving a gap
					// between them.
					float fRadiusIn = fRadius1 - mc_RadiusInitCoef;
					if (i == 1)
					{
						fRadiusIn = fRadius1 + mc_RadiusInitCoef * 0.5f;
						fRadius1 += mc_RadiusInitCoef;
						// Layer 1 indexes after the (iPointNb + 1) * 2 vertices added by layer 0.
						iFirstVertexOffset = mGB.GetVertexCount();
					}

					for (int k = 0; k < iPointNbPlus1; k++)
					{
						float fRadiusCurrent = fRadius1;
						if (k > 0)
						{
							// Layer 1 fills only every other segment, which cuts the outer band
							// into teeth. Each inner vertex sits at 2k and each outer one at 2k+1.
							if (i == 0 || k % 2 == 0)
							{
								mGB.AddTriangle(iFirstVertexOffset + k * 2 + 1, iFirstVertexOffset + k * 2 - 1, iFirstVertexOffset + k * 2 - 2);
								mGB.AddTriangle(iFirstVertexOffset + k * 2, iFirstVertexOffset + k * 2 + 1, iFirstVertexOffset + k * 2 - 2);
							}
						}


						// Points, circle:
						float angle = k * Mathf.PI * 2.0f / iPointNb;
						// The extra point at k = iPointNb lands on 2π and repeats the first,
						// closing the circle.
						Vector3 v = Vector3.right * Mathf.Cos(angle) + Vector3.up * Mathf.Sin(angle);
						
						mGB.AddPoint_Strict(v * fRadiusIn);
						mGB.AddPoint_Strict(v * fRadiusCurrent);
					}
				}
			}
			
			mGB.AllocatNormals(true);
			// All normals face -z because the ring lies in the XY plane.
			mGB.FillNormals(Vector3.back);
		}
		
		Mesh m = mGB.CopyInMesh(null);
		m.Optimize();
		
		if (bLod)
		{
			ms_SawCircleMeshLOD = m;
		}
		else
		{
			ms_SawCircleMesh = m;
		}
		return m;
	}

    public override void OnReserveFromPool()
    {
        base.OnReserveFromPool();

        // This gives a spin of 6.9 to 69 degrees per second in Update.
        m_RotSpeed = UnityEngine.Random.Range(0.3f, 3.0f);
        m_bDone = false;
        m_ToBallStartTime = 0.0f;
        m_AnimIndex = 0;
    }

    protected void FreeThisFromItsPool()
    {
        MonoBehaviourPool<Ring>.instance.TryFree(this);
    }

	void Update()
	{
        Matrix4x4 mTRS;
        Mesh mesh = ms_SawCircleMesh;
        // A squared distance above 2.5e5 means the ring is farther than 500 units away.
        if (MainCamera.instance.CpuSqrDistance(m_Pos) > 2.5e5f) mesh = ms_SawCircleMeshLOD;

        // The spin turns about m_AxisZ and is applied after m_Rot.
        Quaternion animRot = Quaternion.AngleAxis(Time.time * m_RotSpeed * 23.0f, m_AxisZ);
        mTRS = Matrix4x4.TRS(m_Pos, animRot * m_Rot, m_Scale);

        Graphics.DrawMesh(mesh, mTRS, m_Material, this.gameObject.layer);
	}
}
