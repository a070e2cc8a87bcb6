/*
 * Builds a strip mesh two vertices wide and m_NbPointLen long, then each frame rewrites its vertex
 * positions to make it wave while scrolling the texture. BuildMesh fills a MeshGenerationBuffer
 * and copies it into a mesh once. Update edits that buffer's vertex array in place and pushes it
 * back into the same mesh, so it depends on Start having run first.
 */
using UnityEngine;

#pragma warning disable 169

public class MenuBackgroundBar : MonoBehaviour {

	const int nbPointWidth = 2;

	MeshGenerationBuffer m_Mgb;
	Mesh m_Mesh;
	MeshFilter m_MeshFilter;
	public Color m_Color = MyColorAlpha.white(0.5f);
	public float m_Width = 1f;
	public int m_NbPointLen = 20;
	public float m_AnimAmpli = 5f;
	public float m_AnimSpeed = 4f;

	void Start () {
		BuildMesh();

		m_MeshFilter = GetComponent<MeshFilter>();
		m_MeshFilter.mesh = m_Mesh;
	}

	void BuildMesh () {

		int nbPointLen = m_NbPointLen;

		MeshGenerationBuffer mgb = new MeshGenerationBuffer();
		int nbVertices = nbPointLen * nbPointWidth;
		// Sized as two triangles of three indices for each segment between columns, so 20 points
		// give 114.
		int nbFaces = (nbPointLen - 1) * 1 * 3 * 2;
		mgb.Prepare(nbVertices, nbFaces, false, false, true, false);

		Vector3 v = new Vector3();
		
		{
			Vector2 uv;
			for ( int i = 0 ; i < nbPointLen ; i++ ) {
				v = (Vector3.right) * i;
				for ( int j = 0 ; j < nbPointWidth ; j++ ) {
					Vector3 vv = (Vector3.up) * j + v;
					mgb.AddPoint_Strict(vv);
					// Swapping the axes makes the texture's v coordinate run along the length,
					// which the vertical offset in Update then scrolls.
					uv.x = vv.y;
					uv.y = vv.x;
					mgb.AddPreviousUV(uv);

					// Once a previous column exists, the two new vertices and the previous pair
					// form a quad. Example: at i = 1, vertices 2 and 3 join vertices 0 and 1 as
					// the triangles (2,3,0) and (3,1,0).
					if ( j > 0 && i > 0 ) {
						int startPtIndex = mgb.GetVertexCount()-1;
						mgb.AddTriangle(startPtIndex-1, startPtIndex, startPtIndex-1-2);
						mgb.AddTriangle(startPtIndex, startPtIndex-2, startPtIndex-1-2);
					}
				}
			}
		}

		m_Mgb = mgb;

		m_Mesh = m_Mgb.CopyInMesh(null, true);

		GetComponent<MeshRenderer>().material.color = m_Color;
	}

	void Update () {
		float t = Time.time;

		GetComponent<MeshRenderer>().material.SetTextureOffset("_MainTex", Vector2.up * Mathf.Repeat(t * m_AnimSpeed * 4f, 1f));

		float lossyScaleYamp = transform.lossyScale.y * m_AnimAmpli;
		Vector3[] vs = m_Mgb.m_vertices;

		int nbv = m_Mgb.GetVertexCount();
		// Bottom vertices are placed at their vertex index minus half of (count - 1); 40 vertices
		// give x from -19.5 to 18.5, two units apart.
		float xa = -(nbv - 1) * 0.5f;

		for ( int i = 0 ; i < nbv ; i += nbPointWidth ) {
			Vector3 v = (Vector3.right) * i;
			v.x += xa;
			
			float k = i * 0.1f;
			// g grows from 0 toward 1 along the strip, so the wave amplitude grows toward the far
			// end.
			float g = i / (nbv-1.0f);

			float yoffset = lossyScaleYamp * g;

			float xo = yoffset * ( Mathf.Sin(t * m_AnimSpeed + k) + Mathf.Cos(t * m_AnimSpeed * 0.3f + k) );
			xo += 0.4f * yoffset * (Mathf.Sin(t * m_AnimSpeed * 0.3f + k) * Mathf.Cos(t * m_AnimSpeed * 0.69f + k));

			v.y += xo;
			vs[i] = v;

			for ( int j = 1 ; j < nbPointWidth ; j++ ) {
				float yo = Mathf.Sin(t * m_AnimSpeed * 0.56f + k) * 0.5f;
				// The top vertex is lifted by m_Width, scaled by 1 plus a wobble of ±0.5 plus i /
				// m_NbPointLen.
				v.y += m_Width * (1f + yo + i * (1f) / m_NbPointLen);
				vs[i+j] = v;
			}
		}

		m_Mesh.vertices = m_Mgb.m_vertices;
		Bounds b = m_Mesh.bounds;
		// The bounds are reset to fixed extents of 100 around the current centre after the new
		// vertices are assigned.
		b.extents = Vector3.one * 100f;
		m_Mesh.bounds = b;
	}
}
