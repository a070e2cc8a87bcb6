// Stand-in for the engine's runtime services (plain, own code): Time, Screen, Application, Debug,
// PlayerPrefs (a key=value text file), Resources (prefabs the host registers) and Input (fed by the host).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1.0f;
		public static int frameCount { get; internal set; }
	}

	public static class Screen
	{
		public static int width { get; set; } = 1152;
		public static int height { get; set; } = 720;
	}

	public static class Application
	{
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get; set; }
		public static int loadedLevel { get { return 0; } }
		public static bool isLoadingLevel { get { return false; } }

		/// <summary>
		/// Only logs the request in this stub; Unity loads the named level, but here the scene
		/// stays as it is.
		/// </summary>
		public static void LoadLevel(string name)
		{
			Debug.Log("Application.LoadLevel(" + name + ") requested");
		}

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			PlayerPrefs.Save();
			Engine.ms_Quit = true;
		}

		/// <summary>
		/// Only logs the URL in this stub; Unity opens it in the system's browser.
		/// </summary>
		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL(" + url + ")");
		}

		/// <summary>
		/// Only logs the file name in this stub and ignores superSize; Unity writes a screenshot to
		/// that file.
		/// </summary>
		public static void CaptureScreenshot(string filename, int superSize)
		{
			Debug.Log("Application.CaptureScreenshot(" + filename + ")");
		}
	}

	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }
		public static bool developerConsoleVisible { get; set; }

		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}

		/// <summary>
		/// Empty in this stub; Unity draws the line in the Scene view of the editor.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}
	}

	/// <summary>
	/// Keys and values in a plain key=value text file, read on first use and written by Save.
	/// </summary>
	public static class PlayerPrefs
	{
		public static string path = "PlayerPrefs.txt";
		static Dictionary<string, string> ms_Values;

		static Dictionary<string, string> values
		{
			get
			{
				if (ms_Values == null)
				{
					ms_Values = new Dictionary<string, string>();
					if (File.Exists(path))
					{
						foreach (string line in File.ReadAllLines(path))
						{
							int i = line.IndexOf('=');
							if (i > 0)
							{
								ms_Values[line.Substring(0, i)] = line.Substring(i + 1);
							}
						}
					}
				}
				return ms_Values;
			}
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			string s;
			int v;
			return values.TryGetValue(key, out s) && int.TryParse(s, out v) ? v : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			values[key] = value.ToString();
		}

		public static string GetString(string key, string defaultValue = "")
		{
			string s;
			return values.TryGetValue(key, out s) ? s : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			values[key] = value;
		}

		public static void Save()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> pair in values)
			{
				lines.Add(pair.Key + "=" + pair.Value);
			}
			File.WriteAllLines(path, lines);
		}
	}

	public static class Resources
	{
		internal static Dictionary<string, GameObject> ms_Prefabs = new Dictionary<string, GameObject>();

		public static Object Load(string name)
		{
			GameObject prefab;
			return ms_Prefabs.TryGetValue(name, out prefab) ? prefab : null;
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			return Object.ms_Live.FindAll(o => type.IsInstanceOfType(o)).ToArray();
		}
	}

	public enum KeyCode
	{
		None,
		D,
		F,
		Escape,
		F12,
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled,
	}

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	public class Gyroscope
	{
		public bool enabled;
		/// <summary>
		/// Always the identity rotation in this stub, whether or not enabled is set; Unity reports
		/// the device's attitude from the gyroscope.
		/// </summary>
		public Quaternion attitude { get { return Quaternion.identity; } }
	}

	/// <summary>
	/// Touches and keys as the host sets them between frames; phases advance at the end of each frame.
	/// </summary>
	public static class Input
	{
		static List<Touch> ms_Touches = new List<Touch>();
		static Dictionary<KeyCode, int> ms_Keys = new Dictionary<KeyCode, int>(); // 1 down this frame, 2 up this frame
		static Gyroscope ms_Gyro = new Gyroscope();

		public static int touchCount { get { return ms_Touches.Count; } }
		public static Gyroscope gyro { get { return ms_Gyro; } }

		public static Touch GetTouch(int index)
		{
			return ms_Touches[index];
		}

		public static bool GetKeyDown(KeyCode key)
		{
			int state;
			return ms_Keys.TryGetValue(key, out state) && state == 1;
		}

		public static bool GetKeyUp(KeyCode key)
		{
			int state;
			return ms_Keys.TryGetValue(key, out state) && state == 2;
		}

		/// <summary>
		/// Host: finger down (new fingerId) or moved to a position in pixels from the bottom-left.
		/// </summary>
		public static void SetTouch(int fingerId, Vector2 position)
		{
			int i = ms_Touches.FindIndex(t => t.fingerId == fingerId);
			Touch touch = new Touch { fingerId = fingerId, position = position, phase = TouchPhase.Began };
			if (i < 0)
			{
				ms_Touches.Add(touch);
				return;
			}
			touch.phase = ms_Touches[i].phase == TouchPhase.Began ? TouchPhase.Began : TouchPhase.Moved;
			ms_Touches[i] = touch;
		}

		/// <summary>
		/// Host: finger up; the touch is Ended for one frame, then gone.
		/// </summary>
		public static void ReleaseTouch(int fingerId)
		{
			int i = ms_Touches.FindIndex(t => t.fingerId == fingerId);
			if (i >= 0)
			{
				Touch touch = ms_Touches[i];
				touch.phase = TouchPhase.Ended;
				ms_Touches[i] = touch;
			}
		}

		/// <summary>
		/// Host: key down for one frame, up the next.
		/// </summary>
		public static void PressKey(KeyCode key)
		{
			ms_Keys[key] = 1;
		}

		internal static void EndFrame()
		{
			ms_Touches.RemoveAll(t => t.phase == TouchPhase.Ended);
			for (int i = 0; i < ms_Touches.Count; ++i)
			{
				Touch touch = ms_Touches[i];
				touch.phase = TouchPhase.Stationary;
				ms_Touches[i] = touch;
			}
			foreach (KeyCode key in new List<KeyCode>(ms_Keys.Keys))
			{
				if (++ms_Keys[key] > 2)
				{
					ms_Keys.Remove(key);
				}
			}
		}
	}
}
