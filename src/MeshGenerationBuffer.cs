/**** MeshGenerationBuffer:
 * Encapsulate mesh description process.
 * User must call Prepare with size constraint, then build the mesh.
 * Tips:
 * - You can reuse it, buffers will not be reallocated unless needed.
 * - You can regenerate meshes Dynamically
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

//==============================================================================

public class MeshGenerationBuffer {
    public enum EAxis { X, Y, Z };

    // 65K limit for vertices per mesh.
    public const int m_MeshNbMaxVertex = 65000;

    public string m_Name = "unknow";
    public const bool ms_bVerbose = false;

    // vertices
    public int m_FirstVertex;
    public int m_FirstIndex;

    /// <summary>
    /// Capacity arrays: only the first m_FirstVertex entries are in use, and the rest is spare
    /// room. Optional channels stay null until allocated. The copy, move and export paths test them
    /// for null first. AddPoint, AddTriangle and the AddPrevious methods write to colors, normals
    /// and UVs without a check, so those channels must be allocated before they are used.
    /// </summary>
    public Vector3[] m_vertices;
    /// <summary>
    /// Three entries per triangle, each an index into m_vertices. Only the first m_FirstIndex
    /// entries are in use.
    /// </summary>
    public int[] m_triIndices;
    public Color[] m_colors;
    /// <summary>
    /// When this channel is non-null, CopyInMesh sends it as colors32 instead of sending m_colors.
    /// </summary>
    public Color32[] m_color32s;
    public Vector2[] m_UVs;
    public Vector2[] m_UV2s;
    public Vector3[] m_Normals;
    public Vector4[] m_Tangents;

    /// <summary>
    /// Chooses the coordinate that WeldPoints sorts on to narrow its neighbour search.
    /// </summary>
    public EAxis m_MajorSpaceAxis = EAxis.Z;

    /// <summary>
    /// Holds the UVs hidden by NextWeldIgnoreUV until ReleaseNextWeldIgnoreUV puts them back.
    /// </summary>
    private Vector2[] m_WeldBakIgnoredUV;

    //==================================
    // Tmp resources

    public TmpWorkingBuffers m_TmpWorkingBuffers;

    /// <summary>
    /// Scratch arrays for tangent computation and welding. When a buffer keeps one in
    /// m_TmpWorkingBuffers, CalculateTangents and WeldPoints reuse its arrays instead of allocating
    /// new ones on each call.
    /// </summary>
    public class TmpWorkingBuffers {
        //---------
        public Vector3[]    m_Tan1,                     // Tangent
                            m_Tan2;                     // Bitangent

        // Weld:
        public int[] m_WeldNewIndex,                // Work
                     m_WeldAfterRemoveNewIndex;     // Work

        /// <summary>
        /// One sort key per vertex, used by WeldPoints to order vertices along the major axis.
        /// </summary>
        public WeldSortEntry[] m_WeldSorted;

        public TmpWorkingBuffers(int nbV) {
            Constructor(nbV);
        }

        /// <summary>
        /// Sized from the vertex array's capacity, not from m_FirstVertex. It must therefore be
        /// created after Prepare, and created again whenever Prepare reallocates larger arrays.
        /// </summary>
        public TmpWorkingBuffers(MeshGenerationBuffer mgb) {
            int nbV = mgb.m_vertices.Length;
            Constructor(nbV);
        }

        /// <summary>
        /// Every array gets the same length, because each is indexed by vertex number.
        /// </summary>
        private void Constructor(int nbV) {
            m_Tan1 = new Vector3[nbV];
            m_Tan2 = new Vector3[nbV];
            //---------
            m_WeldNewIndex = new int[nbV];
            m_WeldAfterRemoveNewIndex = new int[nbV];
            m_WeldSorted = new WeldSortEntry[nbV];
        }
    }


    //==================================
    // Constructors

    public MeshGenerationBuffer() {}

    /// <summary>
    /// Sizes the buffer to exactly one copy of the mesh, then appends it.
    /// </summary>
    public MeshGenerationBuffer(Mesh mesh) {
        Prepare(mesh);
        Add(mesh);
    }

    /// <summary>
    /// Stacks nb copies of the same mesh one after another. For example, a mesh with 4 vertices and
    /// 6 indices and nb = 3 gives 12 vertices and 18 indices. Copy k has its indices offset by 4k.
    /// </summary>
    public MeshGenerationBuffer(Mesh mesh, int nb) {
        Prepare(mesh, nb);
        for (int i = 0; i < nb; i++)
            Add(mesh);
    }

    //==================================
    public int GetVertexCount() {
        // The vertex cursor doubles as the number of vertices in use.
        return m_FirstVertex;
    }

    public int GetIndexCount() {
        return m_FirstIndex;
    }

    public int GetTriangleCount() {
        // Integer division; a partly written triangle is not counted.
        return m_FirstIndex/3;
    }

    /// <summary>
    /// This is the index that the AddPrevious methods write to. It is -1 when the buffer is empty.
    /// </summary>
    public int GetLastVertexIndex() {
        return m_FirstVertex - 1;
    }

    //============================================================================
    // Tmp resources
    public void CreateTmpWorkingBuffer() {
        // Sized to the current capacity, so call it after Prepare.
        m_TmpWorkingBuffers = new TmpWorkingBuffers(this);
    }

    //==================================
    public void Reset() {
        // Rewinds both cursors only. Array contents stay in place and are overwritten by later
        // adds.
        m_FirstVertex = 0;
        m_FirstIndex = 0;
    }

    //==================================
    public void Free() {
        // Drops all channel arrays. m_TmpWorkingBuffers and the UV backup are left as they are.
        Reset();
        m_vertices  = null;
        m_triIndices = null;
        m_colors = null;
        m_color32s = null;
        m_UVs       = null;
        m_UV2s       = null;
        m_Normals   = null;
        m_Tangents  = null;
    }

    //==================================
    public void Prepare() {
        // Default capacity of 65535 vertices and 65535 indices.
        int nbV = 65535;
        int nbT = 65535;
        Prepare(nbV, nbT);
    }

    public void Prepare(Mesh mesh) {
        // mesh.triangles.Length is the index count, three per triangle.
        Prepare(mesh.vertexCount, mesh.triangles.Length);
    }

    public void Prepare(Mesh mesh, int nb) {
        Prepare(mesh.vertexCount * nb, mesh.triangles.Length * nb);
    }

    public void Prepare(MeshGenerationBuffer gen) {
         // Sized to the used part of gen, not to its capacity.
         Prepare(gen.m_FirstVertex, gen.m_FirstIndex);
    }


    /// <summary>
    /// Assumes no shared vertices, so three vertices and three indices per triangle. For example,
    /// 10 triangles reserve 30 of each.
    /// </summary>
    public void Prepare(int triCount) {
        Prepare(triCount, false);
    }

    public void Prepare(int triCount, bool bTangents) {
        Prepare(triCount * 3, triCount * 3, bTangents);
    }

    public void Prepare(int vertexCount, int indexCount) {
        Prepare(vertexCount, indexCount, false);
    }

    public void Prepare(int vertexCount, int indexCount, bool bTangents) {
        Prepare(vertexCount, indexCount, bTangents, true, true, true);
    }

    /// <summary>
    /// Allocates only when the current arrays are missing or too small.
    /// </summary>
    public void Prepare(int vertexCount, int indexCount, bool bTangents, bool bColors, bool bUVs, bool bNormals) {
        // A negative index count means one index per vertex.
        if (indexCount < 0)  indexCount = vertexCount;

        // On the reuse path the channel flags have no effect. Each optional channel keeps whatever
        // allocation it had before, or stays null.
        if (m_vertices!=null && m_vertices.Length >= vertexCount && m_triIndices.Length >= indexCount) {
            Reset();    // Reuse arrays
        } else {
            // Free runs first so that channels not asked for end up null. m_color32s and m_UV2s
            // are never created here; PrepareUV2 or the Allocat methods do that.
            Free();
            m_vertices  = new Vector3[vertexCount];
            if (bColors)
                m_colors    = new Color[vertexCount];
            m_triIndices = new int[indexCount];
            if (bUVs)
                m_UVs       = new Vector2[vertexCount];
            if (bNormals)
                m_Normals   = new Vector3[vertexCount];
            if (bTangents)
                m_Tangents  = new Vector4[vertexCount];
        }
    }

    public void PrepareUV2() {
        // Replaces any existing UV2 array and sizes it to the vertex capacity.
        m_UV2s       = new Vector2[m_vertices.Length];
    }


    //==================================
    public void FillColors(Color col) {
        // Counts down from m_FirstVertex - 1 to 0, so only the used vertices change.
        for (int i = m_FirstVertex; i-->0;)
            m_colors[i] = col;
    }
    public void FillAlpha(float a) {
        // Changes alpha only and keeps RGB.
        for (int i = m_FirstVertex; i-->0;)
            m_colors[i].a = a;
    }


    public void FillColor32s(Color32 col) {
        for (int i=m_FirstVertex; i-->0;)
            m_color32s[i] = col;
    }
    public void FillAlpha32(byte a) {
        for (int i = m_FirstVertex; i-->0;)
            m_color32s[i].a = a;
    }

    public void FillNormals(Vector3 n) {
        for (int i = m_FirstVertex; i-->0;)
            m_Normals[i] = n;
    }

    //==================================
    // For StreetBuilder when arrays are not allocated before.
    public void AllocatUVs(bool bExactSize) {
        // These allocators do nothing if the channel already exists. With bExactSize the new array
        // matches the current vertex count and leaves no room for more points. Without it the
        // array matches the capacity.
        if (m_UVs!=null)
            return;
        m_UVs       = new Vector2[bExactSize?m_FirstVertex:m_vertices.Length];
    }
    public void AllocatUV2s(bool bExactSize) {
        if (m_UV2s!=null)
            return;
        m_UV2s       = new Vector2[bExactSize?m_FirstVertex:m_vertices.Length];
    }
    public void AllocatColors(bool bExactSize) {
        if (m_colors!=null)
            return;
        m_colors    = new Color[bExactSize?m_FirstVertex:m_vertices.Length];
    }
    public void AllocatColor32s(bool bExactSize) {
        if (m_color32s!=null)
            return;
        m_color32s    = new Color32[bExactSize?m_FirstVertex:m_vertices.Length];
    }
    public void AllocatNormals(bool bExactSize) {
        if (m_Normals!=null)
            return;
        m_Normals   = new Vector3[bExactSize?m_FirstVertex:m_vertices.Length];
    }
    public void AllocatTangents(bool bExactSize) {
        if (m_Tangents!=null)
            return;
        m_Tangents  = new Vector4[bExactSize?m_FirstVertex:m_vertices.Length];
    }

    //============================================================================
    public void CompleteWithDegeneratedPoints(bool bZero) {
        // Fills the unused vertex tail so that the count reaches capacity. It uses zeros when
        // bZero is set or no triangle exists yet. Otherwise it uses copies of vertex 0, so the
        // padding sits on the mesh instead of at the origin.
        if (bZero || m_FirstIndex < 1) {
            Array.Clear(m_vertices, m_FirstVertex, m_vertices.Length - m_FirstVertex);
            m_FirstVertex = m_vertices.Length;

        } else {
            CompleteWithDegeneratedPoints(m_vertices[0]);
        }
    }

    /// <summary>
    /// Moves the vertex cursor to the array end.
    /// </summary>
    public void CompleteWithDegeneratedPoints(Vector3 v) {
        int nb = m_vertices.Length;
        for (int i = m_FirstVertex; i < nb; i++)
            m_vertices[i] = v;
        m_FirstVertex = nb;
    }

    public void CompleteWithDegeneratedTriangles() {
        // Zeroed entries form triangles (0,0,0), which have no area. The index cursor then marks
        // the whole array as used.
        int nb = m_triIndices.Length - m_FirstIndex;
        if (nb >0) {
            Array.Clear(m_triIndices, m_FirstIndex, nb);
            m_FirstIndex = m_triIndices.Length;
        }
    }

    //============================================================================
    // Resize all arrays to used size
    public void Resize() {
        // Trims every allocated array to its used length. Capacity then equals count, so a later
        // Prepare for larger sizes reallocates.
        if (m_vertices.Length != m_FirstVertex)
            Array.Resize(ref m_vertices, m_FirstVertex);

        if (m_colors != null && m_colors.Length != m_FirstVertex)
            Array.Resize(ref m_colors, m_FirstVertex);

        if (m_color32s != null && m_color32s.Length != m_FirstVertex)
            Array.Resize(ref m_color32s, m_FirstVertex);

        if (m_UVs != null && m_UVs.Length != m_FirstVertex)
            Array.Resize(ref m_UVs, m_FirstVertex);

        if (m_UV2s != null && m_UV2s.Length != m_FirstVertex)
            Array.Resize(ref m_UV2s, m_FirstVertex);

        if (m_Normals != null && m_Normals.Length != m_FirstVertex)
            Array.Resize(ref m_Normals, m_FirstVertex);

        if (m_triIndices.Length != m_FirstIndex)
            Array.Resize(ref m_triIndices, m_FirstIndex);

        if (m_Tangents != null && m_Tangents.Length != m_FirstVertex)
            Array.Resize(ref m_Tangents, m_FirstVertex);
    }

    //=================================
    private void CopyInMeshExactSize(Mesh mesh)
    {
        {   // Mesh.vertices
            // Each channel gets a trimmed copy only when its array is longer than the used count.
            // Otherwise the buffer's own array is handed over directly.
            if (m_vertices.Length != m_FirstVertex) {
                Vector3[] v;
                v = new Vector3[m_FirstVertex];
                Array.Copy(m_vertices, v, m_FirstVertex);
                mesh.vertices = v;
            } else {
                mesh.vertices = m_vertices;
            }
        }

        // Mesh.colors32 / mesh.colors
        {
            // Color32 takes priority. m_colors is only looked at when no Color32 channel exists.
            if (m_color32s!=null) {
                if (m_color32s.Length != m_FirstVertex) {
                    Color32[] v;
                    v = new Color32[m_FirstVertex];
                    Array.Copy(m_color32s, v, m_FirstVertex);
                    mesh.colors32 = v;
                } else {
                    mesh.colors32 = m_color32s;
                }
            } else {
                // If m_colors is null, the else branch assigns null.
                if (m_colors != null && m_colors.Length != m_FirstVertex) {
                    Color[] v;
                    v = new Color[m_FirstVertex];
                    Array.Copy(m_colors, v, m_FirstVertex);
                    mesh.colors = v;
                } else {
                    mesh.colors = m_colors;
                }
            }
        }

        // Mesh.uv
        {
            if (m_UVs != null && m_UVs.Length != m_FirstVertex) {
                Vector2[] v;
                v = new Vector2[m_FirstVertex];
                Array.Copy(m_UVs, v, m_FirstVertex);
                mesh.uv = v;
            } else {
                mesh.uv = m_UVs;
            }
        }


        // Mesh.uv2
        {
            if (m_UV2s != null && m_UV2s.Length != m_FirstVertex) {
                Vector2[] v;
                v = new Vector2[m_FirstVertex];
                Array.Copy(m_UV2s, v, m_FirstVertex);
                mesh.uv2 = v;

            } else {
                mesh.uv2 = m_UV2s;
            }
        }

        // Mesh.normals
        {
            if (m_Normals != null && m_Normals.Length != m_FirstVertex) {
                Vector3[] v;
                v = new Vector3[m_FirstVertex];
                Array.Copy(m_Normals, v, m_FirstVertex);
                mesh.normals = v;
            } else {
                mesh.normals = m_Normals;
            }
        }

        // Mesh.tangents
        {
            if (m_Tangents != null && m_Tangents.Length != m_FirstVertex) {
                Vector4[] v;
                v = new Vector4[m_FirstVertex];
                Array.Copy(m_Tangents, v, m_FirstVertex);
                mesh.tangents = v;

            } else {
                mesh.tangents = m_Tangents;
            }
        }

        // Mesh.triangles
        {
            // The index array is trimmed to m_FirstIndex, not to the vertex count.
            if (m_triIndices != null && m_triIndices.Length != m_FirstIndex) {
                int[] v;
                v = new int[m_FirstIndex];
                Array.Copy(m_triIndices, v, m_FirstIndex);
                mesh.triangles = v;
            } else {
                mesh.triangles = m_triIndices;
            }
        }
    }


    //============================================================================
    // Copy buffers as is in a Unity Mesh
    public Mesh CopyInMesh(Mesh mesh) {
        // The default mode trims the buffer's arrays in place before sending them.
        return CopyInMesh(mesh, true, false);
    }

    public Mesh CopyInMesh(Mesh mesh, bool bResize) {
        return CopyInMesh(mesh, bResize, false);
    }


    /// <summary>
    /// There are three modes. bResize trims the buffer itself, which affects later reuse.
    /// Otherwise, without bExactSize, the full-capacity arrays are sent and the index tail is
    /// padded with degenerate triangles, while unused vertex slots go as they are. With bExactSize
    /// only trimmed copies are sent and the buffer is left untouched.
    /// </summary>
    public Mesh CopyInMesh(Mesh mesh, bool bResize, bool bExactSize) {
        if (bResize) {
            Resize();
        } else {
            if (!bExactSize) {
                CompleteWithDegeneratedTriangles();
            }
        }

        // An existing mesh is cleared before it is refilled; otherwise a new one is made.
        if (mesh == null) {
            mesh = new Mesh();
        } else {
            mesh.Clear();
        }

        if (bExactSize) {
            CopyInMeshExactSize(mesh);
        } else {
            // The check tests the array length, not the used count, because this path sends the
            // whole arrays.
            if (m_vertices.Length >=m_MeshNbMaxVertex) {
                Debug.LogError(m_Name + ": m_vertices.Length " + m_vertices.Length + "> 65000"); // will probably be rejected by Unity.
                MyDebug.LogCallStack();
            }

            mesh.vertices = m_vertices;

            if (m_color32s!=null) {
                mesh.colors32 = m_color32s;
            } else {
                mesh.colors = m_colors;
            }

            mesh.uv = m_UVs;
            mesh.uv2 = m_UV2s;
            mesh.normals = m_Normals;
            mesh.tangents = m_Tangents;

            mesh.triangles = m_triIndices;
        }

        return mesh;
    }


    //============================================================================
    // Unity do not support Color32 directly in all it's shaders.
    // Copy buffers as is in a Unity Mesh
    public void CopyColorsInColors32() {
        // Relies on Unity's implicit conversion from Color to Color32. Both arrays must be
        // allocated with at least m_FirstVertex entries.
        for (int i = m_FirstVertex - 1;  i >= 0;  i--) {
            m_color32s[i] = m_colors[i];
        }
    }

    public void CopyVerticesAndNormalsInMesh(Mesh mesh, bool bRecalculateBounds) {
        // Sends the whole arrays, including any unused tail, without touching indices or other
        // channels.
        mesh.vertices = m_vertices;
        mesh.normals = m_Normals;
        if (bRecalculateBounds)
            mesh.RecalculateBounds();
    }

    //============================================================================
    // Separated copy to be resuable.

    public static Dictionary<int, int> CreateCopyPartialWorkingDictionary(int nbV) {
        // The capacity is only a starting size; the dictionary grows as needed.
        return new Dictionary<int, int>(nbV);
    }

    //=================================
    // This function copy points only used into MeshGenerationBuffer 
    // outNewToOrig is optionnal
    // allocateTriCount=-1 <=> triList.Count
    public static MeshGenerationBuffer CopyInNewMeshGenerationBuffer_Partial(
        List<int> triList,
        List<int> outNewToOrig,     // Opt: p_newVertex[newIndex] = origIndex
        int allocateTriCount,
        int[] triIndices, Vector3[] vertices, Color[] colors, Color32[] color32s, Vector3[] normals, Vector2[] UVs, Vector2[] UV2s,
        Vector4[] tangents) 
    {
        // Builds a standalone buffer that holds only the listed triangles and the vertices they
        // use.
        MeshGenerationBuffer res = new MeshGenerationBuffer();
        // Reserves the worst case of three distinct vertices per triangle. For example, two
        // triangles sharing an edge reserve 6 vertices but use 4.
        int nbT = (allocateTriCount<0) ? triList.Count : allocateTriCount;
        // All optional channels start off, then exactly those that the sources provide are
        // allocated.
        res.Prepare(nbT * 3, nbT * 3, false, false, false, false);
        if (colors != null)
            res.AllocatColors(false);
        if (color32s != null)
            res.AllocatColor32s(false);
        if (normals != null)
            res.AllocatNormals(false);
        if (UVs != null)
            res.AllocatUVs(false);
        if (UV2s != null)
            res.AllocatUV2s(false);
        if (tangents != null)
            res.AllocatTangents(false);
        return CopyInMeshGenerationBuffer_Partial(res, null, outNewToOrig, triList, triIndices, vertices, colors, color32s, normals, UVs, UV2s, tangents);
    }

    //=================================
    // indicesDictionary allow temporary buffer resuability accross CopyInMeshGenerationBuffer_Partial calls
    // outNewToOrig is optionnal
    public static MeshGenerationBuffer CopyInMeshGenerationBuffer_Partial(
        MeshGenerationBuffer mgb, Dictionary<int, int> indicesDictionary,
        List<int> outNewToOrig,         // Opt: p_newVertex[newIndex] = origIndex
        List<int> triList, int[] triIndices, Vector3[] vertices, Color[] colors, Color32[] color32s, Vector3[] normals, Vector2[] UVs, Vector2[] UV2s,
        Vector4[] tangents) 
    {
        // Maps each original vertex index to its index in mgb. Clearing it keeps a reused
        // dictionary from carrying over mappings from another call.
        if (indicesDictionary ==null)
            indicesDictionary = CreateCopyPartialWorkingDictionary(triList.Count * 3);
        else
            indicesDictionary.Clear();

        // Writing starts at mgb's current cursors, so the call appends to whatever mgb already
        // holds.
        int vi = mgb.m_FirstIndex;
        int[] oti = mgb.m_triIndices;
        for (int i = 0, nb = triList.Count; i < nb; i++) {
            // Each triList entry is an offset into triIndices (triangle number × 3), not a
            // triangle number.
            int oldTriBase = triList[i];
            for (int j = 0; j < 3; j++) { // 3 points indices for a triangle
                int origIndex = triIndices[oldTriBase + j];
                int newIndex;
                // The first time a vertex appears, its data is copied and it gets a new slot.
                // Later references reuse that slot. For example, triList [0,3] with triIndices
                // [5,6,7,6,7,8] gives new vertices for 5, 6, 7, 8, new indices [0,1,2,1,2,3], and
                // outNewToOrig [5,6,7,8].
                if (!indicesDictionary.TryGetValue(origIndex, out newIndex)) {  // New index ?
                    // add a point
                    newIndex = mgb.AddPoint_FromOtherArrays(origIndex, vertices, colors, color32s, normals, UVs, UV2s, tangents);
                    indicesDictionary.Add(origIndex, newIndex);
                    if (outNewToOrig != null)
                        outNewToOrig.Add(origIndex);
                } 
                oti[vi] = newIndex; // triIndices[vi]
                vi++;
            }
        }
        // Vertices were counted by AddPoint_FromOtherArrays; only the index cursor is set here.
        mgb.m_FirstIndex = vi;
        return mgb;
    }

    //=================================
    public static Mesh CopyInNewMesh_Partial(
        List<int> triList, 
        List<int> outNewToOrig,         // Opt: p_newVertex[newIndex] = origIndex
        int[] triIndices, Vector3[] vertices, Color[] colors, Color32[] color32s, Vector3[] normals, Vector2[] UVs, Vector2[] UV2s,
        Vector4[] tangents) 
    {
        Mesh rM = new Mesh();
        rM.Clear();

        MeshGenerationBuffer mgb = CopyInNewMeshGenerationBuffer_Partial(triList, outNewToOrig, -1, triIndices, vertices, colors, color32s, normals, UVs, UV2s, tangents);

        // CopyInMesh's default mode trims the temporary buffer before sending it.
        return mgb.CopyInMesh(rM);
    }


    //=================================
    // Python/Grasshopper's SubMesh
    public static Mesh CopyMeshInNewMesh_Partial(Mesh srcMesh, List<int> triList) {
        // Reads every channel from the source mesh. Entries in triList must be index offsets, that
        // is, multiples of 3.
        return CopyInNewMesh_Partial(triList,
                     null,
                     srcMesh.triangles, srcMesh.vertices, srcMesh.colors, srcMesh.colors32, srcMesh.normals, srcMesh.uv, srcMesh.uv2, srcMesh.tangents);
    }

    //============================================================================
    // Separated copy to be reusable to split a mesh into several sub meshes

    //=============================
    // Copy only used points 
    public Mesh CopyInNewMesh_Partial(int firstTri, int triCount, bool bTangents) {
        // Turns a triangle range into index offsets. For example, firstTri 2 and triCount 3 give
        // 6, 9 and 12.
        List<int> triList = new List<int>(triCount);
        for (int i = 0; i < triCount; i++)
            triList.Add((firstTri + i) * 3);

        // Tangents are passed only when asked for, so the new buffer allocates that channel only
        // then.
        return CopyInNewMesh_Partial(triList, null, m_triIndices, m_vertices, m_colors, m_color32s, m_Normals, m_UVs, m_UV2s, bTangents ? m_Tangents : null);
    }

    public void SplitInMeshes(List<Mesh> meshes, bool bOptimizeMeshes) {
        // =========================================================================================
        // At this point we ALWAYS have less than maxTriPerMesh triangles with each having spare indices if needed

        //  If smaller than 65K vertices => no need to use complex stuff
        if (m_FirstVertex < m_MeshNbMaxVertex) {
            // Below the vertex limit, one mesh is sent as a trimmed copy and the buffer is left
            // unchanged.
            Mesh rm = new Mesh();
            meshes.Add(rm);
            CopyInMesh(rm, false, true);

            if (bOptimizeMeshes)
                rm.Optimize();
            return;
        }

        // We have MORE than 65K vertices, we must split the mesh carrefully
        int nbTri = m_FirstIndex / 3;
        // Estimates vertices per triangle with a 10% margin to size the chunks. For example,
        // 100000 vertices and 50000 triangles give 2.0 × 1.1 = 2.2 and a limit of 65000 / 2.2 =
        // 29545 triangles. The result is two chunks, of 29545 and 20455 triangles.
        float vFactor = (float)m_FirstVertex / (float)nbTri;
        vFactor *= 1.1f;         // doest not needed 65 * 1024 will be ok with a Buffer with more Vertex than Index (No factor needed).
        int maxTriPerMesh = (int)(m_MeshNbMaxVertex / vFactor);

        int firstTri = 0;
        do {
            // copy the mesh chunk
            int copyNbTri = Mathf.Min(maxTriPerMesh, nbTri);
            // Each chunk copies only the vertices its own triangles reference. Vertices shared
            // across a chunk border are duplicated.
            Mesh m = CopyInNewMesh_Partial(firstTri, copyNbTri, null != m_Tangents);

            // add the mesh to the list of meshes to be returned
            meshes.Add(m);

            if (bOptimizeMeshes)
                m.Optimize();

            // Triangles are taken in order, so every chunk is a contiguous range of the index
            // array.
            firstTri += copyNbTri;
            nbTri -= copyNbTri;
        } while (nbTri > 0);
    }

    //============================================================================

    public float FindMinY() {
        // Returns 0 for an empty buffer rather than an infinity.
        if (m_FirstVertex==0)
            return 0;
        float min = m_vertices[0].y;
        for (int i = 1; i < m_FirstVertex; i++)
            min = Mathf.Min(min, m_vertices[i].y);
        return min;
    }

    //============================================================================
    // Transformations, normal computation and quick AO.
    public void FindMinMax(out Vector3 min, out Vector3 max) {
        // Computes component-wise bounds over the used vertices. Both bounds are zero when the
        // buffer is empty.
        if (m_FirstVertex >= 1) {
            max = min = m_vertices[0];
            for (int i = 1; i < m_FirstVertex; ++i) {
                Vector3 v = m_vertices[i];
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }

        } else {        // should never happens
            max = min = Vector3.zero;
        }
    }

    public Vector3 ComputeTriangleCenter(int tri) {
        // The argument is a triangle number and is scaled to its index offset here.
        tri *= 3;
        return (m_vertices[m_triIndices[tri + 0]] + m_vertices[m_triIndices[tri + 1]] + m_vertices[m_triIndices[tri + 2]]) * (1.0f / 3.0f);
    }
    public Vector3 ComputeTriangleNormal(int tri) {
        tri *= 3;
        // The normal follows winding order, (p1 - p0) × (p2 - p0). A triangle with no area yields
        // a zero vector, because Unity's normalized returns zero for near-zero vectors.
        int i0 = m_triIndices[tri];
        int i1 = m_triIndices[tri + 1];
        int i2 = m_triIndices[tri + 2];
        Vector3 p0 = m_vertices[i0];
        return Vector3.Cross(m_vertices[i1] - p0, m_vertices[i2] - p0).normalized;
    }

    /// <summary>
    /// Averages the vertices, which is not the centre of the bounds. Areas with dense vertices pull
    /// the centre toward them.
    /// </summary>
    public Vector3 ComputeCenter() {
        if (m_FirstVertex == 0)
            return Vector3.zero;
        Vector3 c = m_vertices[0];
        for (int i = 1; i < m_FirstVertex; ++i)
            c += m_vertices[i];
        return c / m_FirstVertex;
    }

    public void CenterVertices() {
        // Moves the vertex average to the origin.
        Translate(-ComputeCenter());
    }
    
    public void Translate(Vector3 t) {
        for (int i = 0; i < m_FirstVertex; ++i)
            m_vertices[i] = m_vertices[i] + t;
    }
    /// <summary>
    /// Scales about the origin, not about the centre. Normals are left unchanged.
    /// </summary>
    public void Scale(float s) {
        for (int i = 0; i < m_FirstVertex; ++i)
            m_vertices[i] = m_vertices[i] * s;
    }
    public void Scale(Vector3 s) {
        for (int i = 0; i < m_FirstVertex; ++i)
            m_vertices[i] = Vector3.Scale(m_vertices[i], s);
    }

    //----------
    public void Transform(Quaternion q) {
        // Builds a pure rotation and uses the overload that renormalizes normals.
        Transform(Matrix4x4.TRS(Vector3.zero, q, Vector3.one));
    }

    /// <summary>
    /// An identity matrix skips all work. Positions take the full matrix, including translation.
    /// Normals go through MultiplyVector, which ignores translation, and are renormalized on
    /// request because a scaling matrix changes their length.
    /// </summary>
    public void Transform(Matrix4x4 mat, bool bNormalize) {
        if (!mat.isIdentity) {
            if (m_Normals != null) {
                if (bNormalize) {
                    for (int i = 0; i < m_FirstVertex; ++i) {
                        m_vertices[i] = mat.MultiplyPoint3x4(m_vertices[i]);
                        m_Normals[i] = mat.MultiplyVector(m_Normals[i]).normalized;
                    }
                } else {
                    for (int i = 0; i < m_FirstVertex; ++i) {
                        m_vertices[i] = mat.MultiplyPoint3x4(m_vertices[i]);
                        m_Normals[i] = mat.MultiplyVector(m_Normals[i]);
                    }
                }
            } else {
                for (int i = 0; i < m_FirstVertex; ++i) {
                    m_vertices[i] = mat.MultiplyPoint3x4(m_vertices[i]);
                }
            }
        }
    }

    public void Transform(Matrix4x4 mat) {
        Transform(mat, true);
    }

    /// <summary>
    /// MultiplyVector ignores translation, and this matrix has none anyway. Normals are not
    /// renormalized, because a rotation keeps their length.
    /// </summary>
    public void Rotate(Quaternion q) {
        Matrix4x4 mat = Matrix4x4.TRS(Vector3.zero, q, Vector3.one);
        if (!mat.isIdentity) {
            if (m_Normals != null) {
                for (int i = 0; i < m_FirstVertex; ++i) {
                    m_vertices[i] = mat.MultiplyVector(m_vertices[i]);
                    m_Normals[i] = mat.MultiplyVector(m_Normals[i]);
                }
            } else {
                for (int i = 0; i < m_FirstVertex; ++i) {
                    m_vertices[i] = mat.MultiplyVector(m_vertices[i]);
                }
            }

        }
    }


    public void InvertCulling() {
        // Swaps the first and third index of each triangle, so (a,b,c) becomes (c,b,a). This
        // reverses the winding, and so the front face. Stored normals stay as they are; use
        // InvertNormals for those.
        for (int i = 0; i < m_FirstIndex; i += 3) {
            int tmp = m_triIndices[i + 0];
            m_triIndices[i + 0] = m_triIndices[i + 2];
            m_triIndices[i + 2] = tmp;
        }
    }

    public void InvertNormals() {
        for (int i = 0; i < m_FirstVertex; ++i)
            m_Normals[i] = -m_Normals[i];
    }


    /// <summary>
    /// Each face normal is normalized before it is summed, so every adjacent face counts equally
    /// whatever its area. For example, a vertex on two faces with normals up and right ends with
    /// (1,1,0)/√2. A vertex that no triangle uses keeps a zero normal.
    /// </summary>
    public void RecomputeNormals() {
        Array.Clear(m_Normals, 0, m_FirstVertex);

        for (int i = 0; i < m_FirstIndex; i += 3) {
            int idx0 = m_triIndices[i + 0];
            int idx1 = m_triIndices[i + 1];
            int idx2 = m_triIndices[i + 2];
            Vector3 p0 = m_vertices[idx0];
            Vector3 n = Vector3.Cross(m_vertices[idx1] - p0, m_vertices[idx2] - p0).normalized;
            m_Normals[idx0] += n;
            m_Normals[idx1] += n;
            m_Normals[idx2] += n;
        }
        for (int i = 0; i < m_FirstVertex; ++i) {
            m_Normals[i].Normalize();
        }
    }

    //============================================================================
    //

    public void CalculateTangents() {
        // m_TmpWorkingBuffers may be null, in which case the static method allocates its own
        // scratch arrays.
        CalculateTangents(m_TmpWorkingBuffers);
    }

    public void CalculateTangents(TmpWorkingBuffers tw) {
        // Writes its result into m_Tangents, so that channel and UVs and normals must be
        // allocated.
        CalculateMeshTangents(tw, m_Tangents,
                              m_triIndices, m_FirstIndex, m_vertices, m_FirstVertex,
                              m_UVs, m_Normals);
    }

    public static void OptimizeAndCalculateNormalsTangents(Mesh mesh, bool bTangents) {
        // Optimize runs first, so the normals and tangents are computed on the reordered data.
        mesh.Optimize();
        mesh.RecalculateNormals();
        if (bTangents)
            CalculateMeshTangents(mesh);
    }

    /// <summary>
    /// The result is written into the given tangents array, then assigned back to the mesh.
    /// </summary>
    public static void CalculateMeshTangents(TmpWorkingBuffers tw, Mesh mesh, Vector4[] tangents) {
        Vector3[] vertices = mesh.vertices;
        mesh.tangents = CalculateMeshTangents(tw, tangents,
                              mesh.triangles, mesh.triangles.Length, vertices, vertices.Length,
                              mesh.uv, mesh.normals);
    }

    public static void CalculateMeshTangents(Mesh mesh) {
        Vector4[] tangents = mesh.tangents;
        // The read value is used unless the mesh has no tangent channel (null or empty), in which
        // case a new array is allocated.
        if (tangents == null || tangents.Length != mesh.vertexCount)  tangents = new Vector4[mesh.vertexCount];

        CalculateMeshTangents(null, mesh, tangents);
    }

    // Same as mesh.RecalculateTangents. Was used for tmp code.
    //   http://forum.unity3d.com/threads/generating-tangent-space-in-c.45027/#post-2913479
    //   http://answers.unity3d.com/questions/7789/calculating-tangents-vector4.html
    public static Vector4[] CalculateMeshTangents(TmpWorkingBuffers twb, Vector4[] tangents,
                              int[] triangles, int triangleCount, Vector3[] vertices, int vertexCount, Vector2[] uv, Vector3[] normals) {
        Vector3 tan1i, tan2i;



        // ===================================
        Vector3[] tan1, tan2;

        // Reused scratch arrays can be longer than vertexCount. Only the range in use is cleared,
        // because the loop adds into them.
        if (twb!=null) {
            tan1 = twb.m_Tan1;
            tan2 = twb.m_Tan2;

            Array.Clear(tan1, 0, vertexCount);
            Array.Clear(tan2, 0, vertexCount);
        } else {
            tan1 = new Vector3[vertexCount];
            tan2 = new Vector3[vertexCount];
        }

        // ===================================
        // http://wiki.unity3d.com/index.php?title=Calculate_Mesh_Tangents
        // Lengyel's Method
        
        for (int a = 0; a < triangleCount; a += 3) {
            // Every triangle edge's UV deltas turn into a tangent (u direction) and a bitangent (v
            // direction) for that face.
            long i1 = triangles[a + 0];
            long i2 = triangles[a + 1];
            long i3 = triangles[a + 2];

            var v1 = vertices[i1];
            var v2 = vertices[i2];
            var v3 = vertices[i3];

            var w1 = uv[i1];
            var w2 = uv[i2];
            var w3 = uv[i3];

            float x1 = v2.x - v1.x;
            float x2 = v3.x - v1.x;
            float y1 = v2.y - v1.y;
            float y2 = v3.y - v1.y;
            float z1 = v2.z - v1.z;
            float z2 = v3.z - v1.z;

            float s1 = w2.x - w1.x;
            float s2 = w3.x - w1.x;
            float t1 = w2.y - w1.y;
            float t2 = w3.y - w1.y;

            // d is the determinant of the triangle's UV edges. It is zero when the UVs are
            // repeated or collinear, and then t stays 1 so the face still adds an unscaled vector.
            // For example, UVs (0,0), (1,0), (0,1) give d = 1, tan1i = v2 - v1 and tan2i = v3 -
            // v1.
            float t = 1.0f;
            float d = s1 * t2 - s2 * t1;
            if (d != 0)
                t = 1.0f/d;

            tan1i.x = (t2 * x1 - t1 * x2) * t;
            tan1i.y = (t2 * y1 - t1 * y2) * t;
            tan1i.z = (t2 * z1 - t1 * z2) * t;

            tan2i.x = (s1 * x2 - s2 * x1) * t;
            tan2i.y = (s1 * y2 - s2 * y1) * t;
            tan2i.z = (s1 * z2 - s2 * z1) * t;

            // Per-face vectors are summed without normalizing, so larger faces weigh more in each
            // vertex's tangent.
            tan1[i1] += tan1i;
            tan1[i2] += tan1i;
            tan1[i3] += tan1i;

            tan2[i1] += tan2i;
            tan2[i2] += tan2i;
            tan2[i3] += tan2i;
        }

        for (long a = 0; a < vertexCount; ++a) {
            var n = normals[a];
            var t = tan1[a];

            // Gram–Schmidt: the tangent is made perpendicular to the normal and normalized. The
            // normal is normalized too.
            Vector3.OrthoNormalize(ref n, ref t);

            // w stores handedness. It is -1 when the accumulated bitangent points against n × t,
            // as happens with mirrored UVs.
            float f = Vector3.Dot(Vector3.Cross(n, t), tan2[a]) < 0.0f ? -1.0f : 1.0f;
            tangents[a].Set(t.x, t.y, t.z, f);
        }

        return tangents;
    }

    //============================================================================
    public void ClearVertices(int firstIndex, int count) {
        // Zeroes positions only. The cursor and other channels are left as they are.
        Array.Clear(m_vertices, firstIndex, count);
    }

    //=============================
    public void NextWeldIgnoreUV() {
        // Hides the UVs so that the next WeldPoints call merges points whatever their UVs.
        // WeldPoints calls ReleaseNextWeldIgnoreUV at its end to bring them back.
        m_WeldBakIgnoredUV = m_UVs;
        m_UVs = null;
    }

    public void ReleaseNextWeldIgnoreUV() {
        // Restores only if m_UVs is still null, so a UV array assigned in the meantime is kept.
        // The backup is dropped either way.
        if (m_UVs == null)
            m_UVs = m_WeldBakIgnoredUV;
        m_WeldBakIgnoredUV = null;
    }

    //=============================
    public struct WeldSortEntry {
        public int m_Index;
        public float m_Dist;

        // Note: not thread safe
        private static WeldSortEntry[] ms_QSortArray;

        public void Set(int index, float dist) {
            m_Index = index;
            m_Dist = dist;
        }
        public static int Compare(WeldSortEntry x, WeldSortEntry y) { return x.m_Dist.CompareTo(y.m_Dist); }

        /// <summary>
        /// In-place quicksort of a[min..max] inclusive by m_Dist. It stores the array in a static
        /// field for the recursive overload and clears the field afterwards. An empty array returns
        /// at once.
        /// </summary>
        public static void QSort(WeldSortEntry[] a, int min, int max) {
            if (a.Length <= 0)
                return;
            ms_QSortArray = a;
            QSort(min, max);
            ms_QSortArray = null;
        }
        /// <summary>
        /// Hoare-style partition around the value of the middle element. It only works while the
        /// static array is set by the overload above.
        /// </summary>
        public static void QSort(int min, int max) {
            int i = min;
            int j = max;
            float x = ms_QSortArray[(min + max) / 2].m_Dist;
            while (i <= j) {
                while (ms_QSortArray[i].m_Dist < x)
                    i++;

                while (ms_QSortArray[j].m_Dist > x)
                    j--;

                // Once the scans cross, everything left of i is at most the pivot and everything
                // right of j is at least the pivot.
                if (i > j)
                    break;

                WeldSortEntry t = ms_QSortArray[i];
                ms_QSortArray[i] = ms_QSortArray[j];
                ms_QSortArray[j] = t;
                ++i;
                --j;
            }

            // Recurses only into sides that still hold two or more entries.
            if (min < j) 
                QSort(min, j);

            if (i < max) 
                QSort(i, max);
        }
    }

    /// <summary>
    /// Orders entries by m_Dist, the same order as WeldSortEntry.Compare, for use with the
    /// framework's sort methods.
    /// </summary>
    public class WeldSortEntryComp : Comparer<WeldSortEntry> {
        public override int Compare(WeldSortEntry x, WeldSortEntry y) {
            if (x.m_Dist == y.m_Dist)
                return 0;
            else if (x.m_Dist < y.m_Dist)
                return -1;
            return 1;
        }
    }


    //==================================
    protected void WeldCopyPointData(int fromIndex, int toIndex) {
        // Moves all allocated channels for one vertex, via CopyPointData.
        CopyPointData(fromIndex, toIndex);
    }

    //==================================
    const float kWeld = 0.001f;     //1mm NOT Sufficient for CityBuilder

    /// <summary>
    /// Uses kWeld as the weld distance and keeps points with different UVs apart.
    /// </summary>
    public int WeldPoints() {
        return WeldPoints(kWeld, false);
    }

    public int WeldPoints(float trigger) {
        return WeldPoints(trigger, false);
    }

    /// <summary>
    /// Merges vertices that lie within trigger of each other, and that share UVs unless
    /// bOnlyVertexPos is set. It then compacts the vertex array, remaps every index, and returns
    /// how many vertices were removed. A negative trigger removes nothing but still restores the
    /// UVs.
    /// </summary>
    public int WeldPoints(float trigger, bool bOnlyVertexPos) {
        // The UV array is saved here because bOnlyVertexPos hides it for the duration of the call.
        Vector2[] oldUVs = m_UVs;
        if (bOnlyVertexPos)
            m_UVs = null;

        int nbV = m_FirstVertex;
        int nbWeldedPoints = 0;

        if (trigger >= 0.0f) {
            //--------------------
            // Working zone to compute newIndex, allow WeldPoints to weld point together and keeps surfaces.
            int[] tmpNewIndex = (m_TmpWorkingBuffers != null) ? m_TmpWorkingBuffers.m_WeldNewIndex : new int[m_FirstVertex];

            //--------------------
            // No weld distcance => no treatment          
            for (int i = 0; i < nbV; i++)
                tmpNewIndex[i] = -1;



            WeldSortEntry[] tmpWeldSorted = (m_TmpWorkingBuffers != null) ? m_TmpWorkingBuffers.m_WeldSorted : new WeldSortEntry[nbV];

            //--------------------
            // Sort by distance alogn X axis (allows to compare only a reduced set of point with next ones).
            // ----
            // Axis candidates: X, Y, Z and average of 3 min & 3 max boudaries components.
            // X seems to be at what is taking more time to weld.
            if (m_MajorSpaceAxis == EAxis.X) {
                for (int i = 0; i < nbV; ++i)
                    tmpWeldSorted[i].Set(i, m_vertices[i].x);
            } else if (m_MajorSpaceAxis == EAxis.Y) {
                for (int i = 0; i < nbV; ++i)
                    tmpWeldSorted[i].Set(i, m_vertices[i].y);
            } else {
                for (int i = 0; i < nbV; ++i)
                    tmpWeldSorted[i].Set(i, m_vertices[i].z);
            }

            // After sorting on one axis, the inner scan can stop at the first point whose gap on
            // that axis already exceeds trigger. Every later point is farther still.
            WeldSortEntry.QSort(tmpWeldSorted, 0, nbV-1);          // not sort: O(N*N) / sort: O( N*N/10 + N*LOG(N) )

            //--------------------
            // Looks at each points and identify points that can replace others.
            float sqrTrigger = trigger * trigger;
            // Greedy grouping: the first unvisited point in sorted order absorbs every unvisited
            // point within trigger of it. This is not transitive. With trigger 0.001 and points a,
            // b, c spaced 0.0008 apart, a absorbs b, and c becomes its own kept point.
            for (int i = 0; i < nbV; i++) {
                int origIdx = tmpWeldSorted[i].m_Index;
                if (tmpNewIndex[origIdx] >= 0)    // already checked
                    continue;

                // At the moment i is kept (do not recopy mode but adapt all triangle index()) 
                tmpNewIndex[origIdx] = origIdx;

                Vector3 p = m_vertices[origIdx];

                float distX = tmpWeldSorted[i].m_Dist;
                for (int j = i + 1; j < m_FirstVertex; ++j) {
                    int origIdxJ = tmpWeldSorted[j].m_Index;
                    if (tmpNewIndex[origIdxJ] >= 0)   // already checked
                        continue;

                    // Sorted order makes every later point at least this far apart on the axis, so
                    // the scan ends here.
                    if (tmpWeldSorted[j].m_Dist - distX > trigger) // skip point too far away
                        break;

                    Vector3 pJ = m_vertices[origIdxJ];
                    // Comparing squared lengths avoids a square root. The test region is a sphere
                    // of radius trigger.
                    if ((p - pJ).sqrMagnitude <= sqrTrigger) {  // check real distance
                        if (m_UVs != null) {    // split on different UVs
                            if (m_UVs[origIdx]!=m_UVs[origIdxJ])
                                continue;
                        }

                        // point will be replaced.
                        tmpNewIndex[origIdxJ] = origIdx;
                        // A merged point is marked at once and skipped afterwards, so each one is
                        // counted a single time.
                        ++nbWeldedPoints;
                    }
                }
            }

            // Clear lists
            tmpWeldSorted = null;


            // Nothing to do ?
            if (nbWeldedPoints > 0) {
                // Must now reorder the array and triangles

                //-----------------
                // tmpNewIndexBak will allows to compare before and after weld (at point index level).
                // Stays at current as default
                int[] tmpNewIndexBak = (m_TmpWorkingBuffers != null) ? m_TmpWorkingBuffers.m_WeldAfterRemoveNewIndex : new int[m_FirstVertex];

                // tmpNewIndexBak maps a kept vertex's original index to its slot after compaction.
                // At first every vertex stays where it is.
                for (int i = 0; i < m_FirstVertex; ++i)
                    tmpNewIndexBak[i] = i;

                // copy in lower buffer
                int nbGoodPoints = m_FirstVertex;
                // Compaction: each hole at i, left by a merged vertex, receives the data of the
                // highest kept vertex above it. Merged vertices at the top are trimmed by lowering
                // nbGoodPoints. For example, with 5 vertices where 1 merges into 0, tmpNewIndex is
                // [0,0,2,3,4]. Vertex 4 moves into slot 1, leaving [0,4,2,3].
                for (int i = 0; i < nbGoodPoints; ++i) {
                    if (tmpNewIndex[i] != i) {
                        for (int j = nbGoodPoints - 1; j > i; --j) {
                            if (tmpNewIndex[j] == j) {
                                WeldCopyPointData(j, i);
                                tmpNewIndexBak[j] = i;
                                do {
                                    nbGoodPoints--;
                                    --j;
                                } while (j > i && tmpNewIndex[j] != j);
                                break;
                            } else
                                nbGoodPoints--;
                        }
                        // Stops as soon as exactly the kept vertices remain.
                        if (nbGoodPoints == m_FirstVertex - nbWeldedPoints)
                            break;
                    }
                }

                // Each index is then remapped in two steps: first to its kept vertex, then to that
                // vertex's new slot. In the example above, index 1 goes to 0 and then to 0, and
                // index 4 goes to 4 and then to 1.
                m_FirstVertex = nbGoodPoints;

                // Reassign triIndices
                for (int i = 0; i < m_FirstIndex; ++i) 
                    m_triIndices[i] = tmpNewIndexBak[tmpNewIndex[m_triIndices[i]]];
            }
        }

        // Restores the UVs hidden for bOnlyVertexPos, then restores any UVs hidden by
        // NextWeldIgnoreUV.
        m_UVs = oldUVs;
        ReleaseNextWeldIgnoreUV();

        return nbWeldedPoints;
    }

    /// <summary>
    /// Counts index references per vertex, moves referenced vertices down into unreferenced slots,
    /// shrinks the count, and remaps indices. It allocates its own arrays on every call.
    /// </summary>
    public void RemoveUnusedPoints() {
        //--------------
        // Count references on points 
        int[] referencesCount = new int[m_FirstVertex];
        // w/o m_TmpWorkingBuffers;

        for (int i = 0; i < m_FirstIndex; i++)
            referencesCount[m_triIndices[i]]++;


        //--------------
        // Move points to have all unused at end of array.

        int[] tmpNewIndexBak = new int[m_FirstVertex];
        // w/o m_TmpWorkingBuffers;

        // Stays at current index as default
        for (int i = 0; i < m_FirstVertex; ++i)
            tmpNewIndexBak[i] = i;

        // copy in lower buffer
        int nbGoodPoints = m_FirstVertex;
        // Same compaction as in WeldPoints, with a zero reference count marking a hole. For
        // example, counts [2,0,1] move vertex 2 into slot 1 and leave 2 vertices, and index 2
        // becomes 1.
        for (int i = 0; i < nbGoodPoints; ++i) {
            if (referencesCount[i] == 0) {
                for (int j = nbGoodPoints - 1; j > i; --j) {
                    if (referencesCount[j] != 0) {
                        CopyPointData(j, i);
                        tmpNewIndexBak[j] = i;
                        do {
                            nbGoodPoints--;
                            --j;
                        } while (j > i && referencesCount[j] == 0);
                        break;
                    } else
                        nbGoodPoints--;
                }
            }
        }

        // Update
        m_FirstVertex = nbGoodPoints;


        // Reassign triIndices
        for (int i = 0; i < m_FirstIndex; ++i)
            m_triIndices[i] = tmpNewIndexBak[m_triIndices[i]];
    }

    //==================================
    public void RemoveTriangles_NormalCulling(Vector3 projNormal, float min, float max) {
        // Collapses every triangle whose unit normal has a dot product with projNormal inside
        // [min, max], by pointing its last two indices at its first. The removal pass then drops
        // it. For example, projNormal up with range [0.99, 1] removes faces that point up.
        // Vertices stay; RemoveUnusedPoints can drop them.
        for (int i = 0; i < m_FirstIndex; i += 3) {
            int idx0 = m_triIndices[i + 0];
            int idx1 = m_triIndices[i + 1];
            int idx2 = m_triIndices[i + 2];
            Vector3 p0 = m_vertices[idx0];
            Vector3 triNormal = Vector3.Cross(m_vertices[idx1] - p0, m_vertices[idx2] - p0).normalized;
            float dp = Vector3.Dot(projNormal, triNormal);


            if (dp >= min && dp <= max) {
                m_triIndices[i + 1] = idx0;
                m_triIndices[i + 2] = idx0;
            }
        }
        RemoveDegeneratedTriangles();
    }


    //==================================
    public void RemoveDegeneratedTriangles() {
        // Tests only for repeated indices, not for distinct vertices that share a position.
        for (int i = 0; i < m_FirstIndex; i += 3) {
            if (m_triIndices[i] == m_triIndices[i + 1]
             || m_triIndices[i] == m_triIndices[i + 2]
             || m_triIndices[i + 1] == m_triIndices[i + 2]) {
                // Swap-with-last removal: the last triangle overwrites this one and the count
                // shrinks. Stepping i back makes the moved triangle get tested too. Triangle order
                // is not kept.
                m_triIndices[i + 0] = m_triIndices[m_FirstIndex - 3 + 0];
                m_triIndices[i + 1] = m_triIndices[m_FirstIndex - 3 + 1];
                m_triIndices[i + 2] = m_triIndices[m_FirstIndex - 3 + 2];
                m_FirstIndex -= 3;
                i -= 3;
            }
        }
    }

    //==================================
    // at point level
    protected void CopyPointData(int fromIndex, int toIndex) {
        // Every allocated channel moves with the position, so a relocated vertex keeps all its
        // attributes.
        m_vertices[toIndex] = m_vertices[fromIndex];

        if (m_Normals != null)
            m_Normals[toIndex] = m_Normals[fromIndex];

        // Both color channels move, as CopyInMesh sends Color32 when both are allocated.
        if (m_colors != null)
            m_colors[toIndex] = m_colors[fromIndex];
        if (m_color32s != null)
            m_color32s[toIndex] = m_color32s[fromIndex];

        if (m_UVs != null)
            m_UVs[toIndex] = m_UVs[fromIndex];

        if (m_UV2s != null)
            m_UV2s[toIndex] = m_UV2s[fromIndex];

        if (m_Tangents != null)
            m_Tangents[toIndex] = m_Tangents[fromIndex];
    }

    //=================================
    // Strict adding => need exact points to have no degenerated triangles

    public int AddPoint_Strict(Vector3 p) {
        // Writes the position only. Other channels keep whatever that slot held before.
        m_vertices[m_FirstVertex] = p;
        return m_FirstVertex++;
    }

    /// <summary>
    /// A channel is copied only when both this buffer and the source have it. Colors copy into
    /// m_colors when possible, and Color32 only otherwise. Tangents are checked on this buffer
    /// alone, so a tangents source must be passed whenever m_Tangents is allocated.
    /// </summary>
    public int AddPoint_FromOtherArrays(int index, 
                                        Vector3[] p, Color[] col, Color32[] col32, Vector3[] n, Vector2[] uv, Vector2[] uv2, Vector4[] tangents
                                        ) {
        m_vertices[m_FirstVertex] = p[index];

        if (m_Normals!=null && n!=null)
            m_Normals[m_FirstVertex] = n[index];

        if (m_colors != null && col != null)
            m_colors[m_FirstVertex] = col[index];
        else if (m_color32s != null && col32 != null)
            m_color32s[m_FirstVertex] = col32[index];

        if (m_UVs!=null && uv!=null)
            m_UVs[m_FirstVertex] = uv[index];

        if (m_UV2s!=null && uv2!=null)
            m_UV2s[m_FirstVertex] = uv2[index];

        if (m_Tangents!=null)
            m_Tangents[m_FirstVertex] = tangents[index];

        return m_FirstVertex++;
    }

    //==================================
    public int AddPoint(Vector3 p, Color col, Vector3 n) {
        // Returns the new vertex's index for use in AddTriangle. UV slots are not written here.
        m_vertices[m_FirstVertex] = p;
        m_Normals[m_FirstVertex] = n;
        m_colors[m_FirstVertex] = col;
        return m_FirstVertex++;
    }

    public int AddPoint(Vector3 p, Color col, Vector3 n, Vector2 uv) {
        // AddPreviousUV writes to the vertex just added.
        int index = AddPoint(p, col, n);
        // AddPreviousUV writes to the vertex just added, so it has to follow AddPoint at once.
        AddPreviousUV(uv);
        return index;
    }

    public int AddPoint(Vector3 p, Color col, Vector2 uv) {
        // Uses an up normal by default.
        return AddPoint(p, col, Vector3.up, uv);
    }

    public int AddPoint(Vector3 p, Color col) {
        return AddPoint(p, col, Vector3.up);
    }

    //==
    public int AddPoint(Vector3[] p, Color col) {
        // Returns the index of the first vertex added. For example, at count 10, adding 4 points
        // returns 10 and fills slots 10 to 13.
        int rNb = m_FirstVertex;
        for (int i = 0; i < p.Length; i++)
            AddPoint(p[i], col);
        return rNb;
    }

    public int AddPoint(List<Vector3> p, Color col) {
        int rNb = m_FirstVertex;
        for (int i = 0; i < p.Count; i++)
            AddPoint(p[i], col);
        return rNb;
    }


    //============================================================================
    // Triangle creation.
    public void AddTriangle(int i0, int i1, int i2) {
        // The indices are stored as given and are not checked against the vertex count.
        m_triIndices[m_FirstIndex + 0] = i0;
        m_triIndices[m_FirstIndex + 1] = i1;
        m_triIndices[m_FirstIndex + 2] = i2;
        m_FirstIndex += 3;
    }

    /// <summary>
    /// Uses zero UVs and up normals by default.
    /// </summary>
    public void AddTriangle(Vector3 p0, Vector3 p1, Vector3 p2, Color col) {
        AddTriangle(p0, p1, p2,
                    Vector2.zero, Vector2.zero, Vector2.zero,
                    col, col, col,
                    Vector3.up, Vector3.up, Vector3.up);
    }

    public void AddTriangle(Vector3 p0, Vector3 p1, Vector3 p2,
                            Color col, Vector2 uv0, Vector2 uv1, Vector2 uv2) {
        AddTriangle(p0, p1, p2,
                    uv0, uv1, uv2,
                    col, col, col,
                    Vector3.up, Vector3.up, Vector3.up);
    }

    public void AddTriangle(Vector3 p0, Vector3 p1, Vector3 p2,
                            Vector2 uv0, Vector2 uv1, Vector2 uv2,
                            Color col0, Color col1, Color col2,
                            Vector3 n0, Vector3 n1, Vector3 n2) {
        // Always adds three new vertices, with no sharing, and writes normals, colors and UVs, so
        // all three channels must be allocated.
        m_vertices[m_FirstVertex + 0] = p0;
        m_vertices[m_FirstVertex + 1] = p1;
        m_vertices[m_FirstVertex + 2] = p2;
        m_Normals[m_FirstVertex + 0] = n0;
        m_Normals[m_FirstVertex + 1] = n1;
        m_Normals[m_FirstVertex + 2] = n2;
        m_colors[m_FirstVertex + 0] = col0;
        m_colors[m_FirstVertex + 1] = col1;
        m_colors[m_FirstVertex + 2] = col2;

        m_UVs[m_FirstVertex + 0] = uv0;
        m_UVs[m_FirstVertex + 1] = uv1;
        m_UVs[m_FirstVertex + 2] = uv2;

        // The indices point at the three vertices just written, in the order given.
        m_triIndices[m_FirstIndex + 0] = m_FirstVertex + 0;
        m_triIndices[m_FirstIndex + 1] = m_FirstVertex + 1;
        m_triIndices[m_FirstIndex + 2] = m_FirstVertex + 2;
        m_FirstVertex += 3;
        m_FirstIndex += 3;
    }

    //==================================
    public void AddPreviousColor(Color c) {
        // The AddPrevious methods overwrite a channel of the most recently added vertex.
        m_colors[m_FirstVertex - 1] = c;
    }

    public void AddPreviousNormal(Vector3 n) {
        m_Normals[m_FirstVertex - 1] = n;
    }

    /// <summary>
    /// The Vector3 argument is converted to Vector2, which drops z.
    /// </summary>
    public void AddPreviousUV(Vector3 uv) {
        m_UVs[m_FirstVertex - 1] = uv;
    }

    public void AddPreviousUV2(Vector3 uv) {
        m_UV2s[m_FirstVertex - 1] = uv;
    }


    public void AddPreviousTangent(Vector4 t0) {
        m_Tangents[m_FirstVertex - 1] = t0;
    }

    public void AddPreviousTangents(Vector4 t0, Vector4 t1, Vector4 t2) {
        // These slots are the last three vertices, matching one AddTriangle call.
        m_Tangents[m_FirstVertex - 3] = t0;
        m_Tangents[m_FirstVertex + 1 - 3] = t1;
        m_Tangents[m_FirstVertex + 2 - 3] = t2;
    }

    //==================================
    // Flatten an MeshGenerationBuffer into this one
    public void Add(MeshGenerationBuffer gb) {
        // Appends only the used part of gb.
        Add(gb, gb.m_FirstVertex, gb.m_FirstIndex);
    }

    public void Add(MeshGenerationBuffer gb, Matrix4x4 mat) {
        Add(gb, 0, 0, gb.m_FirstVertex, gb.m_FirstIndex, mat);
    }

    public void Add(MeshGenerationBuffer gb, Matrix4x4 mat, Matrix4x4 matN, Color defaultCol) {
        // After the append, the new vertices get defaultCol only when gb has no Color array.
        // Color32 is used when this buffer has no Color channel.
        int firstVertexBackUp = m_FirstVertex;
        Add(gb, 0, 0, gb.m_FirstVertex, gb.m_FirstIndex, mat, matN);

        if (gb.m_colors==null) {
            if (m_colors != null)
                Helpers.Fill(m_colors, firstVertexBackUp, m_FirstVertex - 1, defaultCol);
            else if (m_color32s != null) {
                Color32 c32 = defaultCol;
                Helpers.Fill(m_color32s, firstVertexBackUp, m_FirstVertex - 1, c32);
            }
        }
    }

    public void Add(MeshGenerationBuffer gb, int vertexCount, int indexCount) {
        Add(gb, 0, 0, vertexCount, indexCount);
    }

    public void Add(MeshGenerationBuffer gb, int firstVertex, int firstIndex, int vertexCount, int indexCount) {
        Add(gb, firstVertex, firstIndex, vertexCount, indexCount, Matrix4x4.identity);
    }

    public void Add(MeshGenerationBuffer gb, int firstVertex, int firstIndex, int vertexCount, int indexCount, Matrix4x4 mat) {
        Add(gb, firstVertex, firstIndex, vertexCount, indexCount, mat, mat);
    }

    /// <summary>
    /// Copies a vertex range and an index range from gb, but only into channels that exist on both
    /// sides.
    /// </summary>
    public void Add(MeshGenerationBuffer gb, int firstVertex, int firstIndex, int vertexCount, int indexCount, Matrix4x4 mat, Matrix4x4 matNormal) {
        bool bNormals = (gb.m_Normals != null && m_Normals != null);

        System.Array.Copy(gb.m_vertices, firstVertex, m_vertices, m_FirstVertex, vertexCount);

        if (gb.m_colors != null && m_colors != null)
            System.Array.Copy(gb.m_colors, firstVertex, m_colors, m_FirstVertex, vertexCount);

        if (gb.m_color32s != null && m_color32s != null)
            System.Array.Copy(gb.m_color32s, firstVertex, m_color32s, m_FirstVertex, vertexCount);

        if (gb.m_UVs != null && m_UVs != null)
            System.Array.Copy(gb.m_UVs, firstVertex, m_UVs, m_FirstVertex, vertexCount);

        if (bNormals) 
            System.Array.Copy(gb.m_Normals, firstVertex, m_Normals, m_FirstVertex, vertexCount);

        if (gb.m_UV2s != null && m_UV2s != null)
            System.Array.Copy(gb.m_UV2s, firstVertex, m_UV2s, m_FirstVertex, vertexCount);


        System.Array.Copy(gb.m_triIndices, firstIndex, m_triIndices, m_FirstIndex, indexCount);

        // The triangle indices were taken at firstIndex but the points at firstVertex, more or less offsets must be done...
        int idxOffset = m_FirstVertex - firstVertex;
        // Copied indices refer to gb's numbering and are shifted to the new slots. For example,
        // with 100 vertices here and firstVertex 20, gb index 25 becomes 105.
        for (int i = m_FirstIndex + indexCount, ii = m_FirstIndex; ii < i; ii++)
            m_triIndices[ii] += idxOffset;


        // Transform must be done BEFORE normal extraction
        if (!mat.isIdentity) {
            // Only the newly copied range is transformed. matNormal is separate so that a caller
            // can give normals a matrix without translation or scale.
            int nb = m_FirstVertex + vertexCount;
            if (bNormals) {
                for (int i = m_FirstVertex; i < nb; i++) {
                    m_vertices[i] = mat.MultiplyPoint3x4(m_vertices[i]);
                    m_Normals[i] = matNormal.MultiplyVector(m_Normals[i]).normalized;
                }
            } else {
                for (int i = m_FirstVertex; i < nb; i++) {
                    m_vertices[i] = mat.MultiplyPoint3x4(m_vertices[i]);
                }
            }
        }

        // The cursors move last, because the loops above use the old m_FirstVertex as the start of
        // the new range.
        m_FirstVertex += vertexCount;
        m_FirstIndex += indexCount;
    }

    //==================================
    // Flatten an Unity Mesh into this
    public void Add(Mesh mesh) {
        Add(mesh, Matrix4x4.identity, MyColorAlpha.white(1.0f));
    }

    public void Add(Mesh mesh, Matrix4x4 mat, Color defaultCol) {
        int firstVertexBackUp = m_FirstVertex;
        int nbV = mesh.vertexCount;
        int nbT = mesh.triangles.Length;

        // Positions and normals are copied unconditionally, so m_Normals must be allocated and the
        // mesh must supply one normal per vertex.
        Array.Copy(mesh.vertices, 0, m_vertices, m_FirstVertex, nbV);
        Array.Copy(mesh.normals, 0, m_Normals, m_FirstVertex, nbV);
        if (mat.isIdentity) {
            // nothing to do
        } else {
            // Normals use a copy of mat passed through MyMath.RemoveScaleInMatrix, and are
            // renormalized.
            Matrix4x4 matNorm = mat;
            MyMath.RemoveScaleInMatrix(ref matNorm);

            int nb = firstVertexBackUp + nbV;
            for (int i = firstVertexBackUp; i < nb; i++) {
                m_vertices[i] = mat.MultiplyPoint3x4(m_vertices[i]);
                m_Normals[i] = matNorm.MultiplyVector(m_Normals[i]).normalized;
            }
        }

        // UVs are copied only when the mesh has them. Otherwise the slots keep their earlier
        // content.
        if (mesh.uv.Length > 0)
            Array.Copy(mesh.uv, 0, m_UVs, m_FirstVertex, nbV);

        if (mesh.uv2.Length > 0 && m_UV2s != null)
            Array.Copy(mesh.uv2, 0, m_UV2s, m_FirstVertex, nbV);

        // Color wins over Color32. A mesh without colors gets defaultCol.
        if (m_colors != null) {
            if (mesh.colors.Length > 0)
                Array.Copy(mesh.colors, 0, m_colors, m_FirstVertex, nbV);
            else {
                for (int i = firstVertexBackUp + nbV, ii = firstVertexBackUp; ii < i; ii++)
                    m_colors[ii] = defaultCol;
            }

        } else if (m_color32s!=null) {
            if (mesh.colors32.Length > 0) {
                System.Array.Copy(mesh.colors32, 0, m_color32s, m_FirstVertex, nbV);
            } else {
                Color32 c32 = defaultCol;
                for (int i = firstVertexBackUp + nbV, ii = firstVertexBackUp; ii < i; ii++)
                    m_color32s[ii] = c32;
            }
        }


        // m_FirstVertex still holds the old count here, so it serves as the index offset. Mesh
        // vertex 0 maps to firstVertexBackUp.
        int[] ti = mesh.triangles;
        for (int i = 0; i < nbT; i++)
            m_triIndices[m_FirstIndex + i] = ti[i] + m_FirstVertex;

        m_FirstVertex += nbV;
        m_FirstIndex += nbT;
    }

    //==================================
    // Python/Grasshopper's AppendMesh
    public void UpdateVerticesAndNormals(Vector3[] meshVertices, Vector3[] meshNormals, int meshIndex, int meshCount, Matrix4x4 mat) {
        // Overwrites meshCount consecutive blocks of nbV vertices, starting at block meshIndex,
        // all with the same matrix. For example, nbV 24, meshIndex 2 and meshCount 3 write slots
        // 48 to 119. Normals are not renormalized, and the cursors do not move.
        int nbV = meshVertices.Length;
        int v = nbV * meshIndex;

        for (int i = 0; i < meshCount; i++) {
            for (int j = 0; j < nbV; j++) {
                m_vertices[v] = mat.MultiplyPoint3x4(meshVertices[j]);
                m_Normals[v] = mat.MultiplyVector(meshNormals[j]);
                v++;
            }
        }
    }

    //==================================
    // Python/Grasshopper's LoftCurves
    public static void ScaleMesh(Mesh mesh, float scale) {
        // Scales about the origin. Bounds are recalculated because the positions changed.
        Vector3[] verts = mesh.vertices;
        for (int v = mesh.vertexCount, i = 0; i < v; i++) {
            verts[i] = verts[i] * scale;
        }
        mesh.vertices = verts;
        mesh.RecalculateBounds();
    }

    //==================================
    // Python/Grasshopper's LoftCurves
    public void BendXZ(Vector3[] ptXZ) {
        // Shifts each vertex in X and Z by a Catmull-Rom curve through ptXZ, using the vertex's
        // height as the parameter. Heights stay the same because the offset's y is zeroed.
        int nb = ptXZ.Length;

        Vector3 min, max;
        FindMinMax(out min, out max);

        // nb3 is the start index of the last 4-point segment. It requires at least 4 points and a
        // non-zero height range.
        int nb3 = nb - 3 - 1;

        // f maps the height range onto nb3 + 1 segments. For example, 6 points give nb3 = 2. For
        // heights 0 to 3, f = 1, and height 2.5 gives segment 2 at local t = 0.5, using points 2
        // to 5.
        float f = (nb3 + 1) / (max.y - min.y);

        for (int v = 0; v < m_FirstVertex; v++) {
            Vector3 pt = m_vertices[v];
            float t = Mathf.Clamp((pt.y - min.y) * f, 0, nb3 + 1);

            // The top height maps to segment nb3 at local t = 1 rather than to a segment past the
            // end.
            int i = Mathf.Min(Mathf.FloorToInt(t), nb3);
            t -= i;

            Vector3 offset = CatmullRomSpline.CpuPoint(ptXZ[i] , ptXZ[i + 1], ptXZ[i + 2], ptXZ[i + 3], t);
            offset.y = 0;

            m_vertices[v] = pt + offset;
        }
    }

    //==================================
    public static void CpuQuickAO(float trigger, Color occColor,
                                  int nbIndex, int[] triIndices, Vector3[] vertices, Vector3[] normals, Color[] colors
                                  ) {
        // Darkens vertex colors: for each triangle corner it takes the cosine between the vertex
        // normal and the direction to that triangle's centre. Above trigger, the cosine is
        // rescaled to 0..1 and that fraction of occColor is subtracted. For example, trigger 0.5
        // and cosine 0.75 subtract 0.5 × occColor. A shared vertex is darkened once per triangle.
        trigger = Mathf.Clamp01(trigger);

        for (int i = 0; i < nbIndex; i += 3) {
            Vector3 tpCenter = (vertices[triIndices[i + 0]] +
                                vertices[triIndices[i + 1]] +
                                vertices[triIndices[i + 2]]) * (1.0f / 3.0f);
            for (int ii = 2; ii >= 0; --ii) {
                int vi = triIndices[i + ii];
                Vector3 vn = normals[vi];
                Vector3 vp = vertices[vi];
                Vector3 vtp = (tpCenter - vp).normalized;
                float cos = Vector3.Dot(vn, vtp);
                if (cos < trigger)
                    continue;
                cos = (cos - trigger) / (1.0f - trigger);
                colors[vi] -= occColor * (cos);
            }
        }
    }

    public void CpuQuickAO(float trigger, Color occColor) {
        // Uses the buffer's own arrays, so normals and colors must be allocated.
        CpuQuickAO(trigger, occColor, m_FirstIndex, m_triIndices, m_vertices, m_Normals, m_colors);
    }

    //============================================================================
    // Debug.

    public static void GizmoNormal(Mesh mesh, Matrix4x4 parentMat) {
        // Only the translation column of parentMat is applied. Rotation and scale are ignored. At
        // most 10000 normals are drawn.
        Vector3 center = parentMat.GetColumn(3);
        Vector3[] verts = mesh.vertices;
        Vector3[] norms = mesh.normals;
        int len = Mathf.Min(verts.Length, 10000);
        Gizmos.color = Color.green;
        for (int v = 0; v < len; v++) {
            Gizmos.DrawRay(verts[v] + center, norms[v]);
        }
    }

    public static void GizmoFaceNormal(Mesh mesh, Matrix4x4 parentMat) {
        // Draws one ray per face from its centre, using the winding-order normal.
        Vector3 center = parentMat.GetColumn(3);
        Vector3[] verts = mesh.vertices;
        int[] trianges = mesh.triangles;

        Gizmos.color = Color.green;
        for (int v = 0; v < trianges.Length; v += 3) {
            int i0 = trianges[v];
            int i1 = trianges[v + 1];
            int i2 = trianges[v + 2];

            Vector3 n = Vector3.Cross(verts[i1] - verts[i0], verts[i2] - verts[i0]).normalized;


            Gizmos.DrawRay((verts[i2] + verts[i1] + verts[i0]) / 3.0f + center, n);
        }
    }

    // Python Unity FlattenTriangles2UVs()
    public string MeshToString_OBJ() {
        // Writes positions and faces only, for the used part of the buffer.
        StringBuilder sb = new StringBuilder();

        for (int v = 0; v < m_FirstVertex; v++)
            sb.Append(string.Format("v {0} {1} {2}\n", m_vertices[v].x, m_vertices[v].y, m_vertices[v].z));

        sb.Append("\n");

        sb.Append("\n");
        // OBJ face indices start at 1, vertices only: no uv or normal entries are written.
        for (int i = 0; i < m_FirstIndex; i += 3)
            sb.Append(string.Format("f {0} {1} {2}\n",
                m_triIndices[i] + 1, m_triIndices[i + 1] + 1, m_triIndices[i + 2] + 1));

        return sb.ToString();
    }

    public void MeshToFile_OBJ(string filename) {
        using (StreamWriter sw = new StreamWriter(filename)) {
            sw.Write(MeshToString_OBJ());
        }
    }

    public void MeshToFile_PLY(string filename) {
        // Binary PLY: a text header that declares the counts and property layout, followed by raw
        // little-endian floats and ints, which is how BinaryWriter writes them.
        int nbTri = m_FirstIndex / 3;
        int nbV = m_FirstVertex;


        FileStream file = File.Open(filename, FileMode.Create);
        var writer = new BinaryWriter(file);

        StringBuilder sb = new StringBuilder();
        sb.Append("ply\n");
        sb.Append("format binary_little_endian 1.0\n");
        sb.Append("element vertex " + nbV.ToString() + "\n");

        sb.Append("property float x\n");
        sb.Append("property float y\n");
        sb.Append("property float z\n");

        sb.Append("element face " + nbTri.ToString() + "\n");
        sb.Append("property list uchar int vertex_indices\n");

        sb.Append("end_header\n");

        var encoding = new UTF8Encoding(true);
        var strBytes = encoding.GetBytes(sb.ToString());

        writer.Write(strBytes);

        for (int i = 0; i < nbV; i++) {
            writer.Write(m_vertices[i].x);
            writer.Write(m_vertices[i].y);
            writer.Write(m_vertices[i].z);
        }

        for (int i = 0; i < nbTri; i++) {
            // Each face record is a count byte of 3 followed by three 32-bit indices, matching the
            // list uchar int declaration.
            writer.Write((byte)3);
            writer.Write(m_triIndices[i * 3 + 0]);
            writer.Write(m_triIndices[i * 3 + 1]);
            writer.Write(m_triIndices[i * 3 + 2]);
        }

        // Closing the writer also closes the file stream under it.
        writer.Close();
    }
}
