// Stand-in for the engine's GameObject (plain, own code): components, activation, Find by path, the
// old shortcut properties, and the scene's roots.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal static List<GameObject> ms_Roots = new List<GameObject>();

		internal List<Component> m_Components = new List<Component>();
		internal bool m_IsPrefab;
		bool m_ActiveSelf = true;
		Transform m_Transform;

		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			m_Transform = (Transform)Attach(new Transform());
			ms_Roots.Add(this);
		}

		public Transform transform { get { return m_Transform; } }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy { get { return m_ActiveSelf && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy); } }

		internal bool isPrefab { get { return m_Transform.root.gameObject.m_IsPrefab; } }

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public GUIText guiText { get { return GetComponent<GUIText>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
			{
				return;
			}
			bool before = activeInHierarchy;
			m_ActiveSelf = value;
			if (Engine.ms_Started && before != activeInHierarchy && !isPrefab)
			{
				SendActivation(value);
			}
		}

		/// <summary>
		/// Awake (first time) and OnEnable, or OnDisable, to the behaviours of this hierarchy, in creation order.
		/// </summary>
		internal void SendActivation(bool active)
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>(GetComponentsInChildren<MonoBehaviour>(true));
			list.Sort((a, b) => a.m_Order.CompareTo(b.m_Order));
			foreach (MonoBehaviour mb in list)
			{
				if (mb.m_Destroyed)
				{
					continue;
				}
				if (!active)
				{
					mb.SetReceiving(false);
				}
				else if (mb.gameObject.activeInHierarchy)
				{
					mb.Activate();
				}
			}
		}

		Component Attach(Component c)
		{
			c.m_GameObject = this;
			m_Components.Add(c);
			return c;
		}

		public T AddComponent<T>() where T : Component, new()
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component c = Attach((Component)Activator.CreateInstance(type));
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && Engine.ms_Started && activeInHierarchy && !isPrefab)
			{
				mb.Activate();
			}
			return c;
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>() where T : Component
		{
			return m_Components.FindAll(c => c is T).ConvertAll(c => (T)c).ToArray();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
		{
			List<T> list = new List<T>();
			Collect(list, includeInactive);
			return list.ToArray();
		}

		void Collect<T>(List<T> list, bool includeInactive) where T : Component
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return;
			}
			list.AddRange(GetComponents<T>());
			foreach (Transform child in m_Transform.m_Children)
			{
				child.gameObject.Collect(list, includeInactive);
			}
		}

		/// <summary>
		/// Finds an active object by its absolute path ("/Root/HUD") or, without a leading slash, by name
		/// or relative path anywhere in the scene.
		/// </summary>
		public static GameObject Find(string path)
		{
			// Here a path with or without a leading slash is matched from the scene roots, so a
			// bare name finds only a root object, unlike Unity, where Find without a slash
			// searches the whole hierarchy for that name.
			string[] parts = path.TrimStart('/').Split('/');
			foreach (GameObject root in ms_Roots)
			{
				if (root.name == parts[0] && root.m_ActiveSelf && !root.m_IsPrefab)
				{
					Transform t = parts.Length == 1 ? root.transform : root.transform.Find(path.TrimStart('/').Substring(parts[0].Length + 1));
					if (t != null && t.gameObject.activeInHierarchy)
					{
						return t.gameObject;
					}
				}
			}
			return null;
		}

		internal static GameObject CloneHierarchy(GameObject go, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(go.name);
			map[go] = copy;
			map[go.transform] = copy.transform;
			copy.m_ActiveSelf = go.m_ActiveSelf;
			copy.layer = go.layer;
			copy.tag = go.tag;
			if (parent != null)
			{
				copy.transform.SetParentLocal(parent);
			}
			copy.transform.localPosition = go.transform.localPosition;
			copy.transform.localRotation = go.transform.localRotation;
			copy.transform.localScale = go.transform.localScale;
			foreach (Component c in go.m_Components)
			{
				if (!(c is Transform))
				{
					map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType()));
				}
			}
			foreach (Transform child in go.transform.m_Children)
			{
				CloneHierarchy(child.gameObject, copy.transform, map);
			}
			return copy;
		}

		internal void DestroyHierarchy()
		{
			if (Engine.ms_Started && activeInHierarchy && !isPrefab)
			{
				SendActivation(false);
			}
			foreach (Transform child in m_Transform.m_Children.ToArray())
			{
				child.gameObject.DestroyHierarchy();
			}
			foreach (Component c in m_Components.ToArray())
			{
				c.DestroyComponent();
			}
			m_Transform.SetParentLocal(null);
			ms_Roots.Remove(this);
			m_Destroyed = true;
			ms_Live.Remove(this);
		}
	}
}
