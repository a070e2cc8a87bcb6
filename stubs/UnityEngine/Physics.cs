// Stand-in for the engine's physics (plain, own code): sphere bodies against mesh colliders, collision
// messages and mesh raycasts; only the members the game calls. No friction, no spin.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force,
		Acceleration,
		Impulse,
		VelocityChange,
	}

	public enum RigidbodyConstraints
	{
		None,
	}

	public enum RigidbodyInterpolation
	{
		None,
		Interpolate,
		Extrapolate,
	}

	public enum CollisionDetectionMode
	{
		Discrete,
		Continuous,
		ContinuousDynamic,
	}

	public enum PhysicMaterialCombine
	{
		Average,
		Minimum,
		Multiply,
		Maximum,
	}

	/// <summary>
	/// Plain values: nothing reads them but the editor-only physics dump.
	/// </summary>
	public class PhysicMaterial
	{
		public string name = "Default";
		public PhysicMaterialCombine bounceCombine;
		public float bounciness;
		public float dynamicFriction = 0.6f;
		public float dynamicFriction2;
		public PhysicMaterialCombine frictionCombine;
		public Vector3 frictionDirection;
		public Vector3 frictionDirection2;
		public float staticFriction = 0.6f;
		public float staticFriction2;
	}

	public struct ContactPoint
	{
		public Vector3 point;
		public Vector3 normal;
	}

	public class Collision
	{
		public GameObject gameObject;
		public Collider collider;
		public ContactPoint[] contacts;
		public Vector3 relativeVelocity;
		internal List<ContactPoint> m_Points = new List<ContactPoint>();
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Vector2 textureCoord;
		public Collider collider;
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		public static float bounceThreshold = 2f;
		public static int solverIterationCount = 6;
		public static float sleepVelocity = 0.15f;
		public static float sleepAngularVelocity = 0.14f;
		public static float penetrationPenaltyForce;
		public static float minPenetrationForPenalty = 0.01f;
		public static float maxAngularVelocity = 7f;

		/// <summary>
		/// One fixed step: moves every simulated body, pushes it out of the mesh colliders it
		/// penetrates, then sends OnCollisionEnter/OnCollisionStay for each collider touched.
		/// </summary>
		internal static void Simulate(float dt)
		{
			List<Rigidbody> bodies = new List<Rigidbody>();
			List<MeshCollider> colliders = new List<MeshCollider>();
			foreach (Object o in Object.ms_Live)
			{
				if (o is Rigidbody)
				{
					bodies.Add((Rigidbody)o);
				}
				else if (o is MeshCollider)
				{
					colliders.Add((MeshCollider)o);
				}
			}
			foreach (Rigidbody body in bodies)
			{
				body.Step(dt, colliders);
			}
		}
	}

	public class Rigidbody : Component
	{
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic;
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public RigidbodyConstraints constraints;
		public CollisionDetectionMode collisionDetectionMode;
		public RigidbodyInterpolation interpolation;

		[NonSerialized] Vector3 m_Acceleration; // Force and Acceleration since the last step
		[NonSerialized] HashSet<Collider> m_Touching = new HashSet<Collider>(); // colliders touched in the last step

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		/// <summary>
		/// Force and Acceleration act at the next step; Impulse and VelocityChange change the velocity at once.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			switch (mode)
			{
				case ForceMode.Force: m_Acceleration += force / mass; break;
				case ForceMode.Acceleration: m_Acceleration += force; break;
				case ForceMode.Impulse: velocity += force / mass; break;
				default: velocity += force; break;
			}
		}

		internal void Step(float dt, List<MeshCollider> colliders)
		{
			Vector3 a = m_Acceleration;
			m_Acceleration = Vector3.zero;
			if (m_Destroyed || isKinematic || !gameObject.activeInHierarchy || gameObject.isPrefab)
			{
				m_Touching.Clear();
				return;
			}
			if (useGravity)
			{
				a += Physics.gravity;
			}
			velocity += a * dt;
			velocity *= Mathf.Max(0f, 1f - drag * dt);
			SphereCollider sphere = GetComponent<SphereCollider>();
			if (sphere == null || !sphere.enabled)
			{
				position += velocity * dt;
				m_Touching.Clear();
				return;
			}
			// The sphere moves in sub-steps of at most half its radius, so it cannot pass through a surface.
			Vector3 pos = transform.position;
			Vector3 s = transform.lossyScale;
			float radius = sphere.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			Vector3 offset = transform.TransformPoint(sphere.center) - pos;
			Vector3 centre = pos + offset;
			int n = radius > 0f ? Mathf.Clamp(Mathf.CeilToInt(velocity.magnitude * dt / (0.5f * radius)), 1, 16) : 1;
			// only the colliders whose world bounds meet the box swept by the sphere in this step
			Vector3 end = centre + velocity * dt;
			Vector3 reach = Vector3.one * (2f * radius + 0.01f);
			Vector3 min = Vector3.Min(centre, end) - reach;
			Vector3 max = Vector3.Max(centre, end) + reach;
			List<MeshCollider> near = new List<MeshCollider>();
			foreach (MeshCollider mc in colliders)
			{
				if (mc.gameObject != gameObject && mc.IsActive() && mc.Touches(min, max))
				{
					near.Add(mc);
				}
			}
			List<Collision> hits = new List<Collision>();
			List<ContactPoint> points = new List<ContactPoint>();
			for (int i = 0; i < n; ++i)
			{
				centre += velocity * (dt / n);
				foreach (MeshCollider mc in near)
				{
					Vector3 before = velocity;
					points.Clear();
					mc.Collide(ref centre, radius, ref velocity, points);
					if (points.Count == 0)
					{
						continue;
					}
					Collision hit = hits.Find(h => h.collider == mc);
					if (hit == null)
					{
						hit = new Collision { gameObject = mc.gameObject, collider = mc, relativeVelocity = before };
						hits.Add(hit);
					}
					// a collision keeps the contacts of the last sub-step that touched
					hit.m_Points.Clear();
					hit.m_Points.AddRange(points);
				}
			}
			position = centre - offset;

			HashSet<Collider> previous = m_Touching;
			m_Touching = new HashSet<Collider>();
			foreach (Collision hit in hits)
			{
				m_Touching.Add(hit.collider);
			}
			foreach (Collision hit in hits)
			{
				string message = previous.Contains(hit.collider) ? "OnCollisionStay" : "OnCollisionEnter";
				hit.contacts = hit.m_Points.ToArray();
				Collision other = new Collision { gameObject = gameObject, collider = sphere, relativeVelocity = -hit.relativeVelocity };
				other.contacts = Array.ConvertAll(hit.contacts, c => new ContactPoint { point = c.point, normal = -c.normal });
				Send(gameObject, message, hit);
				Send(hit.gameObject, message, other);
			}
		}

		static void Send(GameObject go, string message, Collision collision)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb.m_Receiving && !mb.m_Destroyed)
				{
					mb.Send(message, collision);
				}
			}
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public PhysicMaterial material = new PhysicMaterial();

		internal bool IsActive()
		{
			return enabled && !m_Destroyed && gameObject.activeInHierarchy && !gameObject.isPrefab;
		}

		/// <summary>
		/// The nearest hit within maxDistance along the ray (mesh colliders only).
		/// </summary>
		public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
		{
			hit = new RaycastHit();
			return IsActive() && RaycastShape(ray, ref hit, maxDistance);
		}

		internal virtual bool RaycastShape(Ray ray, ref RaycastHit hit, float maxDistance)
		{
			return false;
		}
	}

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;
		public Vector3 center;
	}

	/// <summary>
	/// Without a sharedMesh, uses the MeshFilter's mesh of the same object. Like the engine, it takes
	/// the mesh's triangles when the mesh is assigned (the game assigns it again after changing it), or
	/// when the object moved.
	/// </summary>
	public class MeshCollider : Collider
	{
		Mesh m_SharedMesh;

		// world-space triangles of m_Mesh posed by m_Matrix
		[NonSerialized] Mesh m_Mesh;
		[NonSerialized] Matrix4x4 m_Matrix;
		[NonSerialized] Vector3[] m_Vertices;
		[NonSerialized] int[] m_Triangles;
		[NonSerialized] Vector2[] m_UV;
		[NonSerialized] Vector3[] m_Normals; // unit face normal per triangle
		[NonSerialized] Vector3[] m_Centres; // centroid per triangle
		[NonSerialized] float[] m_Radii; // bounding radius around the centroid; -1 when degenerate

		public Mesh sharedMesh
		{
			get { return m_SharedMesh; }
			set
			{
				m_SharedMesh = value;
				m_Mesh = null;
			}
		}

		Mesh GetMesh()
		{
			if (sharedMesh != null)
			{
				return sharedMesh;
			}
			MeshFilter filter = GetComponent<MeshFilter>();
			return filter != null ? filter.sharedMesh : null;
		}

		void Build(Mesh mesh, Matrix4x4 m)
		{
			if (ReferenceEquals(m_Mesh, mesh) && Same(m_Matrix, m))
			{
				return;
			}
			m_Mesh = mesh;
			m_Matrix = m;
			Vector3[] local = mesh.vertices;
			m_Triangles = mesh.triangles;
			m_UV = mesh.uv;
			if (m_Vertices == null || m_Vertices.Length != local.Length)
			{
				m_Vertices = new Vector3[local.Length];
			}
			for (int i = 0; i < local.Length; ++i)
			{
				m_Vertices[i] = m.MultiplyPoint3x4(local[i]);
			}
			int count = m_Triangles.Length / 3;
			if (m_Normals == null || m_Normals.Length != count)
			{
				m_Normals = new Vector3[count];
				m_Centres = new Vector3[count];
				m_Radii = new float[count];
			}
			for (int t = 0; t < count; ++t)
			{
				Vector3 a = m_Vertices[m_Triangles[t * 3]];
				Vector3 b = m_Vertices[m_Triangles[t * 3 + 1]];
				Vector3 c = m_Vertices[m_Triangles[t * 3 + 2]];
				Vector3 n = Vector3.Cross(b - a, c - a);
				float len = n.magnitude;
				Vector3 g = (a + b + c) / 3f;
				m_Normals[t] = len > 1e-12f ? n / len : Vector3.zero;
				m_Centres[t] = g;
				m_Radii[t] = len > 1e-12f ? Mathf.Sqrt(Mathf.Max((a - g).sqrMagnitude, Mathf.Max((b - g).sqrMagnitude, (c - g).sqrMagnitude))) : -1f;
			}
		}

		static bool Same(Matrix4x4 a, Matrix4x4 b)
		{
			return a.m00 == b.m00 && a.m10 == b.m10 && a.m20 == b.m20 && a.m01 == b.m01 && a.m11 == b.m11 && a.m21 == b.m21
				&& a.m02 == b.m02 && a.m12 == b.m12 && a.m22 == b.m22 && a.m03 == b.m03 && a.m13 == b.m13 && a.m23 == b.m23;
		}

		/// <summary>
		/// Whether the mesh's world bounds meet the box min..max; takes the pose for Collide.
		/// </summary>
		internal bool Touches(Vector3 min, Vector3 max)
		{
			Mesh mesh = GetMesh();
			if (mesh == null)
			{
				return false;
			}
			Matrix4x4 m = transform.localToWorldMatrix;
			Bounds b = mesh.bounds;
			Vector3 wc = m.MultiplyPoint3x4(b.center);
			Vector3 e = b.extents;
			Vector3 we = new Vector3(Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
				Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
				Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
			if (wc.x + we.x < min.x || wc.x - we.x > max.x || wc.y + we.y < min.y || wc.y - we.y > max.y || wc.z + we.z < min.z || wc.z - we.z > max.z)
			{
				return false;
			}
			Build(mesh, m);
			return true;
		}

		/// <summary>
		/// Pushes the sphere out of every triangle it penetrates, removes the velocity into each, and
		/// adds a contact (closest point, normal) per triangle. Touches must have been called in this step.
		/// </summary>
		internal void Collide(ref Vector3 centre, float radius, ref Vector3 velocity, List<ContactPoint> points)
		{
			for (int t = 0; t < m_Radii.Length; ++t)
			{
				// plain floats: this rejects most triangles, and runs for each of them
				float reach = radius + m_Radii[t];
				float dx = centre.x - m_Centres[t].x, dy = centre.y - m_Centres[t].y, dz = centre.z - m_Centres[t].z;
				if (m_Radii[t] < 0f || dx * dx + dy * dy + dz * dz >= reach * reach)
				{
					continue;
				}
				Vector3 q = ClosestPoint(centre, m_Vertices[m_Triangles[t * 3]], m_Vertices[m_Triangles[t * 3 + 1]], m_Vertices[m_Triangles[t * 3 + 2]]);
				Vector3 d = centre - q;
				float sq = d.sqrMagnitude;
				if (sq >= radius * radius)
				{
					continue;
				}
				float dist = Mathf.Sqrt(sq);
				Vector3 normal = dist > 1e-6f ? d / dist : m_Normals[t];
				centre += normal * (radius - dist);
				velocity -= Mathf.Min(0f, Vector3.Dot(velocity, normal)) * normal;
				points.Add(new ContactPoint { point = q, normal = normal });
			}
		}

		/// <summary>
		/// Closest point to p on the triangle abc (by its Voronoi regions).
		/// </summary>
		static Vector3 ClosestPoint(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
		{
			Vector3 ab = b - a;
			Vector3 ac = c - a;
			Vector3 ap = p - a;
			float d1 = Vector3.Dot(ab, ap);
			float d2 = Vector3.Dot(ac, ap);
			if (d1 <= 0f && d2 <= 0f)
			{
				return a;
			}
			Vector3 bp = p - b;
			float d3 = Vector3.Dot(ab, bp);
			float d4 = Vector3.Dot(ac, bp);
			if (d3 >= 0f && d4 <= d3)
			{
				return b;
			}
			float vc = d1 * d4 - d3 * d2;
			if (vc <= 0f && d1 >= 0f && d3 <= 0f)
			{
				return a + ab * (d1 / (d1 - d3));
			}
			Vector3 cp = p - c;
			float d5 = Vector3.Dot(ab, cp);
			float d6 = Vector3.Dot(ac, cp);
			if (d6 >= 0f && d5 <= d6)
			{
				return c;
			}
			float vb = d5 * d2 - d1 * d6;
			if (vb <= 0f && d2 >= 0f && d6 <= 0f)
			{
				return a + ac * (d2 / (d2 - d6));
			}
			float va = d3 * d6 - d5 * d4;
			if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f)
			{
				return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
			}
			float denom = 1f / (va + vb + vc);
			return a + ab * (vb * denom) + ac * (vc * denom);
		}

		/// <summary>
		/// Ray against every triangle (Moller-Trumbore); the normal faces the ray's origin side and the
		/// texture coordinate interpolates the mesh uv.
		/// </summary>
		internal override bool RaycastShape(Ray ray, ref RaycastHit hit, float maxDistance)
		{
			Mesh mesh = GetMesh();
			if (mesh == null)
			{
				return false;
			}
			Build(mesh, transform.localToWorldMatrix);
			bool found = false;
			float best = maxDistance;
			for (int t = 0; t < m_Radii.Length; ++t)
			{
				if (m_Radii[t] < 0f)
				{
					continue;
				}
				int i0 = m_Triangles[t * 3], i1 = m_Triangles[t * 3 + 1], i2 = m_Triangles[t * 3 + 2];
				Vector3 a = m_Vertices[i0];
				Vector3 e1 = m_Vertices[i1] - a;
				Vector3 e2 = m_Vertices[i2] - a;
				Vector3 p = Vector3.Cross(ray.direction, e2);
				float det = Vector3.Dot(e1, p);
				if (Mathf.Abs(det) < 1e-12f)
				{
					continue;
				}
				float inv = 1f / det;
				Vector3 s = ray.origin - a;
				float u = Vector3.Dot(s, p) * inv;
				if (u < 0f || u > 1f)
				{
					continue;
				}
				Vector3 q = Vector3.Cross(s, e1);
				float v = Vector3.Dot(ray.direction, q) * inv;
				if (v < 0f || u + v > 1f)
				{
					continue;
				}
				float dist = Vector3.Dot(e2, q) * inv;
				if (dist < 0f || dist > best)
				{
					continue;
				}
				found = true;
				best = dist;
				Vector3 n = m_Normals[t];
				hit.point = ray.origin + ray.direction * dist;
				hit.normal = Vector3.Dot(n, ray.direction) > 0f ? -n : n;
				hit.distance = dist;
				hit.textureCoord = m_UV.Length == m_Vertices.Length ? m_UV[i0] * (1f - u - v) + m_UV[i1] * u + m_UV[i2] * v : Vector2.zero;
				hit.collider = this;
			}
			return found;
		}
	}
}
