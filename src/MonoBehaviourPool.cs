using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// A behaviour that lives in a MonoBehaviourPool: inactive while free, active while reserved.
/// </summary>
public class MonoBehaviourInPool : MonoBehaviour
{
	[NonSerialized] public bool		m_bReservedInPool = false;

	/// <summary>Reserved from its pool.</summary>
	public bool IsActive()
	{
		return m_bReservedInPool;
	}

	/// <summary>Called by the pool after the object is reserved and activated.</summary>
	public virtual void OnReserveFromPool()
	{
	}
}

/// <summary>
/// A fixed number of inactive copies of a prefab, made at once under a scene object, reserved and
/// freed without allocation. The latest pool made for T is MonoBehaviourPool&lt;T&gt;.instance.
/// </summary>
public class MonoBehaviourPool<T> where T : MonoBehaviourInPool
{
	public static MonoBehaviourPool<T> instance { get; private set; }

	private T[]		m_Array;
	private int		m_NbFree;

	public MonoBehaviourPool(int capacity, string prefabName, string parentPath)
	{
		instance = this;

		Object prefab = Resources.Load(prefabName);
		Transform parent = GameObject.Find(parentPath).transform;

		m_Array = new T[capacity];
		for (int i = 0; i < capacity; i++)
		{
			GameObject go = (GameObject) Object.Instantiate(prefab);
			go.name = prefabName;
			go.transform.parent = parent;
			go.SetActive(false);
			m_Array[i] = go.GetComponent<T>();
		}
		m_NbFree = capacity;
	}

	/// <summary>The first free one, activated; null when none is free.</summary>
	public T Reserve()
	{
		foreach (T t in m_Array)
		{
			if (!t.m_bReservedInPool)
			{
				t.m_bReservedInPool = true;
				m_NbFree--;
				t.gameObject.SetActive(true);
				t.OnReserveFromPool();
				return t;
			}
		}
		return null;
	}

	/// <summary>Deactivates a reserved one and makes it free again; a free one is left as it is.</summary>
	public void TryFree(T t)
	{
		if (!t.m_bReservedInPool)
		{
			return;
		}
		t.m_bReservedInPool = false;
		m_NbFree++;
		t.gameObject.SetActive(false);
	}

	public void FreeAll()
	{
		foreach (T t in m_Array)
		{
			TryFree(t);
		}
	}

	public T[] GetArray()
	{
		return m_Array;
	}

	public int GetNbFree()
	{
		return m_NbFree;
	}

	public int GetCapacity()
	{
		return m_Array.Length;
	}
}
