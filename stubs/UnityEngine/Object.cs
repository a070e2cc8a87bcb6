// Stand-in for the engine's object model (plain, own code): Object, GameObject, Component,
// Behaviour, MonoBehaviour, the attributes the game names, and the messages these operations send.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Mimics Unity's object model with some differences. Destroy acts at once rather than after
	/// the current update loop, so the object equals null straight after the call. Instantiate
	/// clones only a GameObject or a Component.
	/// </summary>
	public class Object
	{
		internal static List<Object> ms_Live = new List<Object>();
		static int ms_NextID = 1;

		internal bool m_Destroyed;
		readonly int m_ID = ms_NextID++;

		string m_Name = "";

		public virtual string name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public Object()
		{
			ms_Live.Add(this);
		}

		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}

		public override bool Equals(object o)
		{
			return o is Object && this == (Object)o;
		}

		public override int GetHashCode()
		{
			return m_ID;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.m_Destroyed;
			bool bNull = ReferenceEquals(b, null) || b.m_Destroyed;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return o != null;
		}

		/// <summary>
		/// Any other Object fails the cast here, while Unity also clones assets such as materials.
		/// </summary>
		public static Object Instantiate(Object original)
		{
			GameObject go = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = GameObject.CloneHierarchy(go, null, map);
			copy.name = go.name + "(Clone)";
			copy.transform.localPosition = go.transform.position;
			copy.transform.localRotation = go.transform.rotation;
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields(pair.Key, pair.Value, map);
				}
			}
			if (Engine.ms_Started)
			{
				copy.SendActivation(true);
			}
			return map[original];
		}

		/// <summary>
		/// Copies private fields too unless they are marked NonSerialized. Unity's Instantiate
		/// copies only serialized fields and leaves other private fields at their defaults.
		/// </summary>
		static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral || f.IsInitOnly)
					{
						continue;
					}
					object v = f.GetValue(from);
					Type ft = f.FieldType;
					if (v is Array)
					{
						Array a = (Array)((Array)v).Clone();
						for (int i = 0; i < a.Length; ++i)
						{
							a.SetValue(Remap(a.GetValue(i), map), i);
						}
						v = a;
					}
					else if (v is IList && ft.IsGenericType)
					{
						IList l = (IList)Activator.CreateInstance(ft);
						foreach (object e in (IList)v)
						{
							l.Add(Remap(e, map));
						}
						v = l;
					}
					else if (v != null && !ft.IsValueType && !(v is string) && !(v is Object) && !ft.IsDefined(typeof(SerializableAttribute), false) && f.GetValue(to) != null)
					{
						continue;
					}
					f.SetValue(to, Remap(v, map));
				}
			}
			to.CopyEngineState(from);
		}

		static object Remap(object v, Dictionary<Object, Object> map)
		{
			Object o = v as Object;
			Object mapped;
			return (o != null && map.TryGetValue(o, out mapped)) ? mapped : v;
		}

		internal virtual void CopyEngineState(Object from)
		{
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object o = Instantiate(original);
			GameObject go = o as GameObject ?? ((Component)o).gameObject;
			go.transform.position = position;
			go.transform.rotation = rotation;
			return o;
		}

		public static void Destroy(Object o)
		{
			if (o == null)
			{
				return;
			}
			GameObject go = o as GameObject;
			if (go != null)
			{
				go.DestroyHierarchy();
				return;
			}
			Component c = o as Component;
			if (c != null)
			{
				c.DestroyComponent();
				return;
			}
			o.m_Destroyed = true;
			ms_Live.Remove(o);
		}

		/// <summary>
		/// Does nothing here; in Unity the object is kept when a new scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object o)
		{
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> list = new List<Object>();
			foreach (Object o in ms_Live)
			{
				if (type.IsInstanceOfType(o) && !o.m_Destroyed)
				{
					GameObject go = o as GameObject ?? (o is Component ? ((Component)o).gameObject : null);
					if (go == null || (go.activeInHierarchy && !go.isPrefab))
					{
						list.Add(o);
					}
				}
			}
			return list.ToArray();
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
		}
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;
		internal int m_Order;
		static int ms_NextOrder;

		public Component()
		{
			m_Order = ms_NextOrder++;
		}

		public GameObject gameObject { get { return m_GameObject; } }

		public override string name
		{
			get { return m_GameObject.name; }
			set { m_GameObject.name = value; }
		}
		public Transform transform { get { return m_GameObject.transform; } }
		public Rigidbody rigidbody { get { return m_GameObject.rigidbody; } }
		public Renderer renderer { get { return m_GameObject.renderer; } }
		public Collider collider { get { return m_GameObject.collider; } }
		public AudioSource audio { get { return m_GameObject.audio; } }
		public Camera camera { get { return m_GameObject.camera; } }
		public Light light { get { return m_GameObject.light; } }
		public GUIText guiText { get { return m_GameObject.guiText; } }
		public GUITexture guiTexture { get { return m_GameObject.guiTexture; } }
		public ParticleSystem particleSystem { get { return m_GameObject.particleSystem; } }

		public T GetComponent<T>() where T : Component
		{
			return m_GameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return m_GameObject.GetComponent(type);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
		{
			return m_GameObject.GetComponentsInChildren<T>(includeInactive);
		}

		internal void DestroyComponent()
		{
			MonoBehaviour mb = this as MonoBehaviour;
			if (mb != null)
			{
				mb.SetReceiving(false);
				if (mb.m_Awoken)
				{
					mb.Send("OnDestroy");
				}
			}
			m_GameObject.m_Components.Remove(this);
			m_Destroyed = true;
			ms_Live.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		bool m_bEnabled = true;

		public bool enabled
		{
			get { return m_bEnabled; }
			set
			{
				if (m_bEnabled == value)
				{
					return;
				}
				m_bEnabled = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if (mb != null && mb.m_Awoken)
				{
					mb.SetReceiving(value && gameObject.activeInHierarchy);
				}
			}
		}

		internal override void CopyEngineState(Object from)
		{
			m_bEnabled = ((Behaviour)from).m_bEnabled;
		}
	}

	/// <summary>
	/// Messages (Awake, Start, Update, OnCollisionEnter, ...) are found by name, public or not, on the
	/// class or its base classes, and sent only while the behaviour is enabled and its object active.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		static Dictionary<string, MethodInfo> ms_Methods = new Dictionary<string, MethodInfo>();

		internal bool m_Awoken;
		internal bool m_Started;
		internal bool m_Receiving;

		internal bool Send(string message, params object[] args)
		{
			string key = GetType().FullName + "." + message;
			MethodInfo m;
			if (!ms_Methods.TryGetValue(key, out m))
			{
				for (Type t = GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					foreach (MethodInfo c in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (c.Name == message && c.GetParameters().Length <= 1)
						{
							m = c;
							break;
						}
					}
				}
				ms_Methods[key] = m;
			}
			if (m == null)
			{
				return false;
			}
			try
			{
				m.Invoke(this, m.GetParameters().Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException.ToString());
			}
			return true;
		}

		/// <summary>
		/// Sends OnEnable/OnDisable when the behaviour starts or stops receiving messages.
		/// </summary>
		internal void SetReceiving(bool b)
		{
			if (m_Receiving == b)
			{
				return;
			}
			m_Receiving = b;
			Send(b ? "OnEnable" : "OnDisable");
		}

		internal void Activate()
		{
			if (!m_Awoken)
			{
				m_Awoken = true;
				Send("Awake");
			}
			if (enabled && gameObject.activeInHierarchy && !m_Destroyed)
			{
				SetReceiving(true);
			}
		}
	}
}
