/*
 * Gives all pooled walls one shared mesh, built once from the first wall's own mesh with UVs and
 * normals dropped and vertex colors added.
 */
using UnityEngine;

public class Wall : MonoBehaviourInPool
{	// Private
	static Mesh		ms_Mesh = null;

	// Colors
	public Color	m_Color0 = new Color(0.0f , 0.0f , 0.0f , 0.0f);
	public Color	m_Color1 = new Color(0.0f , 0.0f , 0.0f , 0.0f);

	//////////////////////////////////////////////////////////////

	void Awake()
	{ // Init erase id with ground mesh
		MeshFilter				mf = GetComponent<MeshFilter>();
		
		if(null == ms_Mesh)
		{
			MeshGenerationBuffer	mgb = new MeshGenerationBuffer(mf.mesh); // Only to erase the ground faces

			Mesh					m;

			m = new Mesh();
			mgb.AllocatColors(true);
			mgb.FillColors(m_Color0); // Heighted erasing


			mgb.m_UVs     = null;
			mgb.m_Normals = null;
			for(int i = 0 ; i < mgb.m_FirstVertex ; i++)
			{
				// Vertices above y = 0 take m_Color1 and collapse onto the local Y axis; the
				// others take m_Color0. Only indices below m_FirstVertex are visited.
				if(mgb.m_vertices[i].y > 0.0f)
				{
					mgb.m_colors[i] = m_Color1;

					mgb.m_vertices[i].x = 0.0f;
					mgb.m_vertices[i].z = 0.0f;
				}
				else
				{
					mgb.m_colors[i] = m_Color0;
				}
			}
			ms_Mesh = mgb.CopyInMesh(null , true);
			ms_Mesh.Optimize();
		}
		mf.sharedMesh = ms_Mesh;
	}
}
