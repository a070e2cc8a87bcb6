// Stand-in for the engine's renderer side (plain, own code): Mesh, Material, Shader, Texture, Renderer,
// MeshRenderer, MeshFilter, Light, LensFlare, ParticleSystem, GL, Graphics, Gizmos, RenderSettings,
// QualitySettings and LayerMask. Nothing is drawn; meshes and materials keep what they are given.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps its arrays; getters give copies, empty arrays when unset. colors and colors32 are one
	/// channel: setting one clears the other, and reading the unset one converts the set one.
	/// Setting triangles recalculates the bounds.
	/// </summary>
	public class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector2[] m_UV = new Vector2[0];
		Vector2[] m_UV2 = new Vector2[0];
		Color[] m_Colors = new Color[0];
		Color32[] m_Colors32 = new Color32[0];
		Vector4[] m_Tangents = new Vector4[0];
		int[] m_Triangles = new int[0];

		public Bounds bounds;

		static T[] Copy<T>(T[] a)
		{
			return a == null ? new T[0] : (T[])a.Clone();
		}

		public Vector3[] vertices { get { return Copy(m_Vertices); } set { m_Vertices = Copy(value); } }
		public Vector3[] normals { get { return Copy(m_Normals); } set { m_Normals = Copy(value); } }
		public Vector2[] uv { get { return Copy(m_UV); } set { m_UV = Copy(value); } }
		public Vector2[] uv2 { get { return Copy(m_UV2); } set { m_UV2 = Copy(value); } }
		public Vector4[] tangents { get { return Copy(m_Tangents); } set { m_Tangents = Copy(value); } }
		public int vertexCount { get { return m_Vertices.Length; } }

		public int[] triangles
		{
			get { return Copy(m_Triangles); }
			set
			{
				m_Triangles = Copy(value);
				RecalculateBounds();
			}
		}

		public Color[] colors
		{
			get { return m_Colors.Length > 0 ? Copy(m_Colors) : Array.ConvertAll(m_Colors32, c => (Color)c); }
			set
			{
				m_Colors = Copy(value);
				m_Colors32 = new Color32[0];
			}
		}

		public Color32[] colors32
		{
			get { return m_Colors32.Length > 0 ? Copy(m_Colors32) : Array.ConvertAll(m_Colors, c => (Color32)c); }
			set
			{
				m_Colors32 = Copy(value);
				m_Colors = new Color[0];
			}
		}

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_UV = new Vector2[0];
			m_UV2 = new Vector2[0];
			m_Colors = new Color[0];
			m_Colors32 = new Color32[0];
			m_Tangents = new Vector4[0];
			m_Triangles = new int[0];
			bounds = new Bounds();
		}

		/// <summary>
		/// Each vertex gets the normalized sum of the area-weighted normals of the triangles that use it.
		/// </summary>
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_Vertices.Length];
			for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
			{
				int i0 = m_Triangles[i], i1 = m_Triangles[i + 1], i2 = m_Triangles[i + 2];
				Vector3 face = Vector3.Cross(m_Vertices[i1] - m_Vertices[i0], m_Vertices[i2] - m_Vertices[i0]);
				n[i0] += face;
				n[i1] += face;
				n[i2] += face;
			}
			for (int i = 0; i < n.Length; ++i)
			{
				n[i] = n[i].normalized;
			}
			m_Normals = n;
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			Vector3 min = m_Vertices[0], max = m_Vertices[0];
			foreach (Vector3 v in m_Vertices)
			{
				min = Vector3.Min(min, v);
				max = Vector3.Max(max, v);
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		public void Optimize()
		{
		}

		public void MarkDynamic()
		{
		}
	}

	public class Shader : Object
	{
		static Dictionary<string, Shader> ms_Shaders = new Dictionary<string, Shader>();
		static Dictionary<string, int> ms_IDs = new Dictionary<string, int>();

		/// <summary>
		/// The shader of that name (made on first request).
		/// </summary>
		public static Shader Find(string name)
		{
			Shader s;
			if (!ms_Shaders.TryGetValue(name, out s))
			{
				s = new Shader { name = name };
				ms_Shaders[name] = s;
			}
			return s;
		}

		public static int PropertyToID(string name)
		{
			int id;
			if (!ms_IDs.TryGetValue(name, out id))
			{
				id = ms_IDs.Count + 1;
				ms_IDs[name] = id;
			}
			return id;
		}
	}

	public enum FilterMode
	{
		Point,
		Bilinear,
		Trilinear,
	}

	public class Texture : Object
	{
		public FilterMode filterMode = FilterMode.Bilinear;
	}

	/// <summary>
	/// Named properties by Shader.PropertyToID id; "_Color" is color, "_MainTex" is mainTexture.
	/// An unset color reads as (0, 0, 0, 0). The shader is not kept.
	/// </summary>
	public class Material : Object
	{
		static readonly int ms_ColorID = Shader.PropertyToID("_Color");
		static readonly int ms_MainTexID = Shader.PropertyToID("_MainTex");

		Dictionary<int, Color> m_Colors = new Dictionary<int, Color>();
		Dictionary<int, float> m_Floats = new Dictionary<int, float>();
		Dictionary<int, Texture> m_Textures = new Dictionary<int, Texture>();
		Dictionary<int, Vector2> m_Offsets = new Dictionary<int, Vector2>();

		public Material(Shader shader)
		{
		}

		public Material(Material source)
		{
			name = source.name;
			m_Colors = new Dictionary<int, Color>(source.m_Colors);
			m_Floats = new Dictionary<int, float>(source.m_Floats);
			m_Textures = new Dictionary<int, Texture>(source.m_Textures);
			m_Offsets = new Dictionary<int, Vector2>(source.m_Offsets);
		}

		public Color color { get { return GetColor(ms_ColorID); } set { SetColor(ms_ColorID, value); } }
		public int passCount { get { return 1; } }

		public Texture mainTexture
		{
			get
			{
				Texture t;
				return m_Textures.TryGetValue(ms_MainTexID, out t) ? t : null;
			}
			set { m_Textures[ms_MainTexID] = value; }
		}

		public Color GetColor(int id)
		{
			Color c;
			return m_Colors.TryGetValue(id, out c) ? c : new Color();
		}

		public void SetColor(int id, Color value) { m_Colors[id] = value; }
		public void SetFloat(int id, float value) { m_Floats[id] = value; }
		public void SetTextureOffset(string name, Vector2 offset) { m_Offsets[Shader.PropertyToID(name)] = offset; }

		public bool SetPass(int pass)
		{
			return true;
		}
	}

	/// <summary>
	/// material gives the renderer its own copy of the shared material on first read, then that copy;
	/// setting material makes the given one the renderer's own; setting sharedMaterial shares it.
	/// </summary>
	public class Renderer : Component
	{
		Material m_Material;
		bool m_OwnMaterial;

		public bool enabled = true;

		public Material sharedMaterial
		{
			get { return m_Material; }
			set
			{
				m_Material = value;
				m_OwnMaterial = false;
			}
		}

		public Material material
		{
			get
			{
				if (!m_OwnMaterial && m_Material != null)
				{
					m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" };
					m_OwnMaterial = true;
				}
				return m_Material;
			}
			set
			{
				m_Material = value;
				m_OwnMaterial = true;
			}
		}

		internal override void CopyEngineState(Object from)
		{
			m_OwnMaterial = false;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	/// <summary>
	/// mesh and sharedMesh are the same mesh here (no copy on read).
	/// </summary>
	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f;
	}

	public class LensFlare : Behaviour
	{
		public float brightness = 1f;
		public Color color = Color.white;
	}

	/// <summary>
	/// A plain array of particles: nothing moves, ages or emits by itself.
	/// </summary>
	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position;
			public Color32 color;
		}

		Particle[] m_Particles = new Particle[0];

		public int maxParticles = 1000;

		public int particleCount { get { return m_Particles.Length; } }

		public int GetParticles(Particle[] particles)
		{
			int n = Math.Min(particles.Length, m_Particles.Length);
			Array.Copy(m_Particles, particles, n);
			return n;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			m_Particles = new Particle[Math.Min(size, maxParticles)];
			Array.Copy(particles, m_Particles, m_Particles.Length);
		}
	}

	/// <summary>
	/// Immediate-mode drawing: every call does nothing.
	/// </summary>
	public static class GL
	{
		public const int QUADS = 7;

		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadOrtho() { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void TexCoord2(float x, float y) { }
		public static void Vertex3(float x, float y, float z) { }
	}

	public static class Graphics
	{
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
		{
		}
	}

	public static class Gizmos
	{
		public static Color color;

		public static void DrawRay(Vector3 from, Vector3 direction)
		{
		}
	}

	public static class RenderSettings
	{
		public static bool fog;
		public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static float fogStartDistance;
		public static float fogEndDistance = 300f;
	}

	public static class QualitySettings
	{
		public static int antiAliasing;
	}

	public struct LayerMask
	{
		/// <summary>
		/// "Default" for layer 0; other layers have no name here.
		/// </summary>
		public static string LayerToName(int layer)
		{
			return layer == 0 ? "Default" : "";
		}
	}
}
