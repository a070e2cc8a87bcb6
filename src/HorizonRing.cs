/*
 * Builds an open vertical band around the origin once in Awake, then tints its material every
 * frame from the road's night coefficient. Bottom vertices are strongest in the inside color at
 * the seam and fade to transparent black opposite it; top vertices are transparent black. Update
 * needs Awake to have cached the material and needs Road.instance to exist.
 */
using UnityEngine;

public class HorizonRing : BkgCameraGameObject
{
    private const   float       mc_Radius = 0.5f;
    private         Material    m_Material;
    public int        m_NbPoint = 64;
    public float      m_Height = 200.0f;
    public Color      m_InsideColor = MyColorAlpha.white(1.0f);
    public Color      m_DayColor = MyColorAlpha.white(1.0f);
    public Color      m_NightColor = MyColorAlpha.white(1.0f);
    private Color     m_ColorBlack = MyColorAlpha.black(0.0f);

    public HorizonRing()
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
        int iVertNb = m_NbPoint * 2;
        int iTriIndiceNb = (m_NbPoint - 1) * 3 * 2;
        mGB.Prepare(iVertNb, iTriIndiceNb, false, true, false, false);

        Color color = MyColorAlpha.black(0.0f);
        Vector3 vPos = Vector3.zero;
        for (int i=0; i < m_NbPoint; i++)
        {
            float angle = i * Mathf.PI * 2.0f / (m_NbPoint - 1);
            // The π/2 offset puts the seam on the +z side, where point 0 meets the duplicate point
            // m_NbPoint-1.
            angle += Mathf.PI * 0.5f;
            vPos.x = Mathf.Cos(angle) * mc_Radius;
            vPos.y = 0.0f;
            vPos.z = Mathf.Sin(angle) * mc_Radius;
            mGB.AddPoint_Strict(vPos);
            // The weight is 1 at both seam ends and 0 mid-ring; with 64 points, i=16 gives
            // (15.5/31.5)³ ≈ 0.12.
            mGB.AddPreviousColor(Color.Lerp(color, m_InsideColor,
                                        Mathf.Pow(Mathf.Abs(i - (m_NbPoint - 1) * 0.5f) / ((m_NbPoint-1) * 0.5f), 3)));

            vPos.y = m_Height;
            mGB.AddPoint_Strict(vPos);
            mGB.AddPreviousColor(color);
            if (i > 0)
            {
                // Bottom vertices are even and top ones odd, so each pair of triangles closes the
                // quad between points i-1 and i.
                mGB.AddTriangle((i - 1) * 2 + 1, (i - 1) * 2, i * 2);
                mGB.AddTriangle((i - 1) * 2 + 1, i * 2, i * 2 + 1);
            }
        }

        Mesh m = mGB.CopyInMesh(null);
        m.Optimize();

        GetComponent<MeshFilter>().sharedMesh = m;

        Renderer renderer = this.GetComponent<Renderer>();
        m_Material = renderer.material;
    }

    void Update()
    {
        base.Update();

        Road road = Road.instance;
        Color color = Color.Lerp(m_DayColor, m_NightColor, road.GetNightCoef());
        // Abs makes the fade symmetric: 0.5 keeps the day/night tint, 0.75 blends 25% toward
        // black, and both 0 and 1 give full transparent black.
        color = Color.Lerp(color, m_ColorBlack,
                    Mathf.Pow(Mathf.Abs((road.GetNightCoef() - 0.5f) / (1.0f - 0.5f)), 2));        // (0.5, 1.0] -> [0.0f, 1.0f]
        m_Material.SetColor(road.GetShaderColorID(), color);
    }
}
