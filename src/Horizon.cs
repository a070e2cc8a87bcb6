/*
 * Builds a cone-shaped fan mesh once in Awake and gives it to the MeshFilter. The apex sits far
 * below the origin in the inside color, and the rim is a closed circle of outside-colored points.
 */
using UnityEngine;

public class Horizon : BkgCameraGameObject
{
    private const float mc_Radius = 0.5f;
    public int          m_NbPoint = 64;
    public Color        m_OutsideColor = MyColorAlpha.white(1.0f);
    public Color        m_InsideColor = MyColorAlpha.black(1.0f);

    public Horizon()
        : base()
    {
    }

    void Start()
    {
        base.Start();
    }

    void Awake()
    {
        MeshGenerationBuffer mGB = new MeshGenerationBuffer();
        int iVertNb = m_NbPoint + 1;
        int iTriIndiceNb = (m_NbPoint - 1) * 3;
        mGB.Prepare(iVertNb, iTriIndiceNb, false, true, false, true);

        mGB.AddPoint(Vector3.zero + Vector3.down * 1000.0f, m_InsideColor);
        mGB.AddPreviousNormal(Vector3.up);
        Color color = m_OutsideColor;
        Vector3 vPos = Vector3.zero;
        for (int i=0; i < m_NbPoint; i++)
        {
            // Dividing by m_NbPoint - 1 puts the last point at 2π, repeating the first so the fan
            // closes; with 64 points the step is 2π/63.
            float angle = i * Mathf.PI * 2.0f / (m_NbPoint - 1);
            vPos.x = Mathf.Cos(angle) * mc_Radius;
            vPos.z = Mathf.Sin(angle) * mc_Radius;
            mGB.AddPoint(vPos, color);
            mGB.AddPreviousNormal(Vector3.up);
            if (i > 0)
            {
                // Vertex 0 is the apex, so rim point i is vertex i+1.
                mGB.AddTriangle(0, i+1, i+1 - 1);
            }
        }

        Mesh m = mGB.CopyInMesh(null);
        m.Optimize();

        GetComponent<MeshFilter>().sharedMesh = m;
    }
}
