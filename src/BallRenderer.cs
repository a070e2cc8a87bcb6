/*
 * Builds a sphere mesh at Awake: six point grids, each rotated to a cube face and normalized onto
 * radius mc_Radius, are welded, copied into a Mesh and given to the MeshFilter.
 */
using UnityEngine;

public class BallRenderer : MonoBehaviour
{
#region members
	const int	mc_vCount = 12;
	float 		mc_Radius = 0.5f;
#endregion
    #region methods

	void AddGrid(MeshGenerationBuffer mgb, Quaternion quat)
	{
		// With 12 points decal is 5.5, so grid coordinates 0..11 become -5.5..5.5 and z = 11
		// becomes 5.5, one face of a centered cube.
		var decal = new Vector3(mc_vCount - 1,mc_vCount - 1,mc_vCount - 1) * 0.5f;
		Matrix4x4 quatMat = Matrix4x4.TRS(-decal, quat, Vector3.one);
		Vector3 v = Vector3.zero;
		v.z = mc_vCount - 1;
		for (int j = 0; j < mc_vCount; j++)
        {
            for (int i = 0; i < mc_vCount; i++)
            {
				v.x = j;
				v.y = i;
				mgb.AddPoint_Strict(quatMat.MultiplyVector(v - decal).normalized * mc_Radius);
				if( i > 0 && j > 0 )
				{
					// c is the point just added; with c-1 (previous i), c-mc_vCount (previous j)
					// and c-1-mc_vCount (diagonal) it closes one quad as two triangles.
					int c = mgb.GetVertexCount() - 1;
					mgb.AddTriangle(c-1, c, c - 1 - mc_vCount);
					mgb.AddTriangle(c, c - mc_vCount, c - 1 - mc_vCount);
				}
			}
        }
    }
	void	Awake () 
	{
		var mgb = new MeshGenerationBuffer();
		int nbFaces = 6;
		int nbMaxVertices = mc_vCount * mc_vCount * nbFaces;
		int nbMaxTriangles = (mc_vCount - 1) * (mc_vCount - 1) * 3 * 2 * nbFaces;
		mgb.Prepare(nbMaxVertices, nbMaxTriangles, false, false, false, false);
		AddGrid(mgb, Quaternion.Euler(0,0,0));
		AddGrid(mgb, Quaternion.Euler(0,90,0));
		AddGrid(mgb, Quaternion.Euler(0,180,0));
		AddGrid(mgb, Quaternion.Euler(0,270,0));
		AddGrid(mgb, Quaternion.Euler(90,0,0));
		AddGrid(mgb, Quaternion.Euler(270,0,0));
		mgb.WeldPoints();
		mgb.AllocatNormals(true);
        Mesh mesh = mgb.CopyInMesh(null, true);
        mesh.RecalculateNormals();
        mesh.Optimize();
		gameObject.GetComponent<MeshFilter>().mesh = mesh;
	}
    #endregion methods
}
