// Stand-in for the engine's player loop (plain, own code): the host builds the scene, registers the
// prefabs, starts the scene and runs frames; this sends the messages in the engine's order.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Engine
	{
		internal static bool ms_Started;
		internal static bool ms_Quit;
		static float ms_FixedAccumulator;

		/// <summary>
		/// False once Application.Quit was called.
		/// </summary>
		public static bool isRunning { get { return !ms_Quit; } }

		/// <summary>
		/// Takes a hierarchy out of the scene and serves it to Resources.Load under its name.
		/// </summary>
		public static void RegisterPrefab(GameObject prefab)
		{
			prefab.m_IsPrefab = true;
			Resources.ms_Prefabs[prefab.name] = prefab;
		}

		/// <summary>
		/// Every active behaviour gets Awake then OnEnable, in creation order.
		/// </summary>
		public static void StartScene()
		{
			ms_Started = true;
			foreach (MonoBehaviour mb in Behaviours())
			{
				if (!mb.m_Destroyed && !mb.gameObject.isPrefab && mb.gameObject.activeInHierarchy)
				{
					mb.Activate();
				}
			}
		}

		static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (Object o in Object.ms_Live)
			{
				if (o is MonoBehaviour)
				{
					list.Add((MonoBehaviour)o);
				}
			}
			list.Sort((a, b) => a.m_Order.CompareTo(b.m_Order));
			return list;
		}

		static void SendAll(List<MonoBehaviour> list, string message, bool cameraOnly = false)
		{
			foreach (MonoBehaviour mb in list)
			{
				if (mb.m_Receiving && mb.m_Started && !mb.m_Destroyed && (!cameraOnly || mb.GetComponent<Camera>() != null))
				{
					mb.Send(message);
				}
			}
		}

		/// <summary>
		/// One frame of 1/60 s: Start for new behaviours, fixed steps (FixedUpdate, physics), Update,
		/// LateUpdate, OnPreRender/OnPostRender on camera objects, OnGUI.
		/// </summary>
		public static void RunFrame()
		{
			Time.frameCount++;
			Time.deltaTime = 1.0f / 60.0f * Time.timeScale;
			Time.time += Time.deltaTime;
			List<MonoBehaviour> list = Behaviours();
			foreach (MonoBehaviour mb in list)
			{
				if (mb.m_Receiving && !mb.m_Started && !mb.m_Destroyed)
				{
					mb.m_Started = true;
					mb.Send("Start");
				}
			}
			ms_FixedAccumulator += Time.deltaTime;
			while (ms_FixedAccumulator >= Time.fixedDeltaTime)
			{
				ms_FixedAccumulator -= Time.fixedDeltaTime;
				SendAll(list, "FixedUpdate");
				Physics.Simulate(Time.fixedDeltaTime);
			}
			SendAll(list, "Update");
			SendAll(list, "LateUpdate");
			SendAll(list, "OnPreRender", true);
			SendAll(list, "OnPostRender", true);
			GUI.frameLabels.Clear();
			Event.current = new Event { type = EventType.Repaint };
			SendAll(list, "OnGUI");
			Input.EndFrame();
		}
	}
}
