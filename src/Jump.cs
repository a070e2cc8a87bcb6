/*
 * Pools Jump objects. The first Jump's Awake turns its MeshFilter mesh into one static mesh, which
 * every Jump then uses for drawing and collision, so that first instance's colors apply to all.
 */
using UnityEngine;

public class JumpPool : MonoBehaviourPool<Jump>
{
    public JumpPool() : base(64, "Jump", "/Root/#[Instancied]")
    {
    }
};

public class Jump : MonoBehaviourInPool
{
    public const float mc_OftY = 0.1f;
    public const float mc_ShrinkY = 30.0f;
    private static Mesh ms_Mesh = null;
    private static bool ms_bMeshCollider;
    public Color m_Color0;
    public Color m_Color1;

    /// <summary>
    /// Tilts up toward (0, 1, -0.5), about 26.6 degrees back toward -z.
    /// </summary>
    public static Quaternion ms_Rot = Quaternion.FromToRotation(Vector3.up, new Vector3(0.0f, 1.0f, -0.5f).normalized);

    void Awake()
    {
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        if (null == ms_Mesh)
        {
            MeshGenerationBuffer mGB = new MeshGenerationBuffer(meshFilter.mesh);
            Mesh m = new Mesh();

            mGB.AllocatColors(true);
            mGB.FillColors(m_Color0);
            Vector3[] normals = mGB.m_Normals;

            mGB.m_UVs = null;
            // Vertices are reshaped in this tilted frame and rotated back afterwards. Any vertex
            // below -mc_OftY drops to -mc_ShrinkY, with x scaled by 5 and z by 2, so y = -0.2
            // becomes -30.
            mGB.Rotate(ms_Rot);
            for (int i = 0; i < mGB.m_FirstVertex; i++)          // all
            {
                if (mGB.m_vertices[i].y < -mc_OftY)
                {
                    mGB.m_vertices[i].y = -mc_ShrinkY;
                    mGB.m_vertices[i].x *= 5.0f;
                    mGB.m_vertices[i].z *= 2.0f;     // The whole mesh more or less stretched in z
                }

                // Vertices whose normal points mostly up or sideways get the second color.
                if (normals[i].y > 0.5f || Mathf.Abs(normals[i].x) > 0.5f)
                {
                    mGB.m_colors[i] = m_Color1;
                }
            }
            mGB.Rotate(Quaternion.Inverse(ms_Rot));

            ms_Mesh = mGB.CopyInMesh(null);
            // Normals are rebuilt because the stretching changed the face directions.
            ms_Mesh.RecalculateNormals();
            ms_Mesh.Optimize();
        }

        meshFilter.sharedMesh = ms_Mesh;

        // Mesh collider, here
        GetComponent<MeshCollider>().sharedMesh = ms_Mesh;
    }
}
