// The host's part: builds the objects and prefabs that the game's scripts look up (shared/SCENE.md, blank
// placeholder art), starts the scene and runs frames at 60 per second from an input script of timed
// touches and keys. Usage: Example [script] (default example/play.txt). The `screen` command prints the
// visible texts, texture rectangles, playing sounds and the frame's GUI labels.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// Shared cube for every MeshFilter that Make creates; BuildScene sets it first, since Make
	/// assigns whatever it holds at that moment.
	/// </summary>
	static Mesh ms_Cube;

	/// <summary>
	/// Each frame applies the commands now due, runs the frame, then acts on any due screen or end
	/// commands. Commands must be in non-decreasing time order, because the scan stops at the first
	/// one that is not yet due.
	/// </summary>
	public static int Main(string[] args)
	{
		string script = args.Length > 0 ? args[0] : Path.Combine("example", "play.txt");
		List<string[]> commands = new List<string[]>();
		foreach (string line in File.ReadAllLines(script))
		{
			// "1.5 down 0 100 200" gives five words; blank lines, lines with only one word and
			// lines whose first word starts with # are dropped.
			string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length >= 2 && !words[0].StartsWith("#"))
			{
				commands.Add(words);
			}
		}
		BuildScene();
		Engine.StartScene();
		int next = 0;
		for (int frame = 0; Engine.isRunning; ++frame)
		{
			// 60 steps per second: frame 90 gives now = 1.5, so a command timed 1.5 is applied
			// just before frame 90 runs.
			float now = frame / 60.0f;
			int first = next;
			for (; next < commands.Count && Seconds(commands[next]) <= now; ++next)
			{
				Apply(commands[next]);
			}
			Engine.RunFrame();
			// screen and end act after RunFrame, so they see this frame's result; first marks
			// where this frame's commands begin, so only those are checked.
			for (int i = first; i < next; ++i)
			{
				if (commands[i][1] == "screen")
				{
					PrintScreen(now);
				}
				else if (commands[i][1] == "end")
				{
					PlayerPrefs.Save();
					return 0;
				}
			}
			// After the frame of the last command the run ends and prefs are saved, even without
			// an end line.
			if (next >= commands.Count)
			{
				PlayerPrefs.Save();
				return 0;
			}
		}
		// Reached only if the engine stops by itself; prefs are not saved on this path.
		return 0;
	}

	/// <summary>
	/// Invariant culture, so "0.5" parses the same under any system locale; a word that is not a
	/// number throws FormatException.
	/// </summary>
	static float Seconds(string[] command)
	{
		return float.Parse(command[0], CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// "down id x y" sets a touch, "up id" releases it, and "key Name" presses the KeyCode with
	/// that exact name. screen and end do nothing here because Main handles them after the frame;
	/// any other word throws.
	/// </summary>
	static void Apply(string[] c)
	{
		switch (c[1])
		{
			case "down":
				Input.SetTouch(int.Parse(c[2]), new Vector2(float.Parse(c[3], CultureInfo.InvariantCulture), float.Parse(c[4], CultureInfo.InvariantCulture)));
				break;
			case "up":
				Input.ReleaseTouch(int.Parse(c[2]));
				break;
			case "key":
				Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), c[2]));
				break;
			case "screen":
			case "end":
				break;
			default:
				throw new FormatException("unknown command: " + string.Join(" ", c));
		}
	}

	/// <summary>
	/// Recurses up to the root, giving paths like "/Root/HUD/GO", the same form Make takes.
	/// </summary>
	static string PathOf(Transform t)
	{
		return t.parent == null ? "/" + t.name : PathOf(t.parent) + "/" + t.name;
	}

	/// <summary>
	/// Only enabled components are listed, and audio only while playing; newlines are escaped so
	/// each item stays on one line.
	/// </summary>
	static void PrintScreen(float now)
	{
		Console.WriteLine("== screen at " + now.ToString("0.00", CultureInfo.InvariantCulture) + " s");
		foreach (GUIText text in GameObject.FindObjectsOfType(typeof(GUIText)))
		{
			if (text.enabled)
			{
				Console.WriteLine("text " + PathOf(text.transform) + ": " + text.text.Replace("\n", "\\n"));
			}
		}
		foreach (GUITexture texture in GameObject.FindObjectsOfType(typeof(GUITexture)))
		{
			if (texture.enabled)
			{
				// Pixel position is viewport position times screen size plus the inset offset: the
				// replay icon at x 0.9 with inset x -32 prints 688 on an 800-pixel-wide screen.
				Vector3 p = texture.transform.position;
				Rect r = texture.pixelInset;
				Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "texture {0}: x {1} y {2} w {3} h {4} alpha {5:0.00}", PathOf(texture.transform),
					p.x * Screen.width + r.x, p.y * Screen.height + r.y, r.width, r.height, texture.color.a));
			}
		}
		foreach (AudioSource source in GameObject.FindObjectsOfType(typeof(AudioSource)))
		{
			if (source.enabled && source.isPlaying)
			{
				Console.WriteLine("audio " + PathOf(source.transform) + ": " + source.clip.name + (source.mute ? " (muted)" : ""));
			}
		}
		foreach (string label in GUI.frameLabels)
		{
			Console.WriteLine("label: " + label.Replace("\n", "\\n"));
		}
	}

	/// <summary>
	/// Makes the object at an absolute path (parents created empty when missing) with the given components.
	/// </summary>
	static GameObject Make(string path, params Type[] components)
	{
		// Every segment but the last is looked up, the first among roots and the rest as children,
		// and is made empty by a recursive call when missing, so "/Root/HUD/V2/Speed" creates
		// /Root, /Root/HUD and /Root/HUD/V2 as needed. The last segment is always a new object,
		// even if one with its name exists.
		Transform parent = null;
		string[] parts = path.TrimStart('/').Split('/');
		for (int i = 0; i < parts.Length - 1; ++i)
		{
			Transform t = parent == null ? RootNamed(parts[i]) : parent.Find(parts[i]);
			parent = t != null ? t : Make("/" + string.Join("/", parts, 0, i + 1)).transform;
		}
		GameObject go = new GameObject(parts[parts.Length - 1]);
		if (parent != null)
		{
			go.transform.parent = parent;
		}
		foreach (Type type in components)
		{
			go.AddComponent(type);
		}
		// After the components are added, a MeshFilter gets the shared cube and a Renderer gets
		// its own new white material, so no two renderers share a material unless a caller
		// replaces it.
		if (go.GetComponent<MeshFilter>() != null)
		{
			go.GetComponent<MeshFilter>().sharedMesh = ms_Cube;
		}
		if (go.GetComponent<Renderer>() != null)
		{
			go.GetComponent<Renderer>().sharedMaterial = NewMaterial();
		}
		return go;
	}

	/// <summary>
	/// Sees only an active root that is not a prefab; on null, Make creates the root.
	/// </summary>
	static Transform RootNamed(string name)
	{
		GameObject go = GameObject.Find("/" + name);
		return go == null ? null : go.transform;
	}

	/// <summary>
	/// Position is in viewport units, 0 to 1 across the screen; the text starts as the object's own
	/// name until a script sets it.
	/// </summary>
	static GameObject Text(string path, float x, float y)
	{
		GameObject go = Make(path, typeof(GUIText));
		go.transform.position = new Vector3(x, y, 0);
		go.guiText.text = go.name;
		go.guiText.fontSize = 24;
		return go;
	}

	/// <summary>
	/// The inset is in pixels around the viewport point; (-32, -32, 64, 64) centres a 64-pixel
	/// square on it.
	/// </summary>
	static GameObject Texture(string path, float x, float y, Rect inset)
	{
		GameObject go = Make(path, typeof(GUITexture));
		go.transform.position = new Vector3(x, y, 0);
		go.guiTexture.pixelInset = inset;
		return go;
	}

	static Material NewMaterial()
	{
		Material m = new Material(Shader.Find("Diffuse"));
		m.color = Color.white;
		return m;
	}

	/// <summary>
	/// Cube of side 2 centred on the origin, with four vertices per face (24 in all), so each face
	/// has its own flat normal and a 0-to-1 UV square.
	/// </summary>
	static Mesh Cube()
	{
		List<Vector3> v = new List<Vector3>();
		List<Vector3> n = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>();
		List<int> tri = new List<int>();
		Vector3[] axes = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
		foreach (Vector3 normal in axes)
		{
			// Rotating (x, y, z) to (y, z, x) gives an axis at right angles to the normal, and the
			// cross product gives a third: for (1, 0, 0), a is (0, 0, 1) and b is (0, -1, 0).
			Vector3 a = new Vector3(normal.y, normal.z, normal.x);
			Vector3 b = Vector3.Cross(normal, a);
			int first = v.Count;
			for (int k = 0; k < 4; ++k)
			{
				// k = 0..3 gives (s, t) = (-1,-1), (1,-1), (1,1), (-1,1), walking round the face;
				// the two triangles added below share the diagonal from corner 0 to corner 2.
				float s = (k == 1 || k == 2) ? 1 : -1;
				float t = k >= 2 ? 1 : -1;
				v.Add(normal + a * s + b * t);
				n.Add(normal);
				uv.Add(new Vector2((s + 1) / 2, (t + 1) / 2));
			}
			tri.AddRange(new[] { first, first + 2, first + 1, first, first + 3, first + 2 });
		}
		Mesh mesh = new Mesh();
		mesh.name = "Cube";
		mesh.vertices = v.ToArray();
		mesh.normals = n.ToArray();
		mesh.uv = uv.ToArray();
		mesh.triangles = tri.ToArray();
		mesh.RecalculateBounds();
		return mesh;
	}

	static void BuildScene()
	{
		ms_Cube = Cube();
		Rect icon = new Rect(-32, -32, 64, 64);
		Rect none = new Rect(0, 0, 0, 0);

		Make("/Main", typeof(Main));
		GameObject audio = Make("/AudioManager", typeof(MainAudioManager));
		MainAudioManager manager = audio.GetComponent<MainAudioManager>();
		manager.m_NbVoice = 4;
		// Reflection fills every public AudioClip field with a blank clip named after the field,
		// so a new clip field needs no change here.
		foreach (FieldInfo f in typeof(MainAudioManager).GetFields())
		{
			if (f.FieldType == typeof(AudioClip))
			{
				f.SetValue(manager, new AudioClip(f.Name, f.Name == "m_GameMusic" ? 60 : 1));
			}
		}
		Make("/AudioManager/Voice", typeof(AudioSource), typeof(AudioSrc));
		Make("/AudioManager/Music", typeof(AudioSource), typeof(MusicSrc)).audio.volume = 1;
		// Centred, with an inset twice the screen size, the overlay reaches half a screen past
		// each edge (-400 to 1200 on an 800-pixel width); alpha 0 starts it clear.
		GameObject fade = Texture("/FadeGamePlay", 0.5f, 0.5f, new Rect(-Screen.width, -Screen.height, Screen.width * 2, Screen.height * 2));
		fade.guiTexture.color = new Color(0, 0, 0, 0);

		Make("/Root/#[Instancied]");
		GameObject camera = Make("/Root/#MainCamera", typeof(Camera), typeof(MainCamera), typeof(MainCameraBkg));
		camera.camera.fieldOfView = 50;
		camera.transform.position = new Vector3(0, 3, -6);
		Make("/Root/#MainCamera/Plane", typeof(MeshFilter), typeof(MeshRenderer));
		Make("/Root/#MainCamera/Horizon", typeof(MeshFilter), typeof(MeshRenderer), typeof(Horizon));
		Make("/Root/#MainCamera/HorizonRing", typeof(MeshFilter), typeof(MeshRenderer), typeof(HorizonRing));
		Make("/Root/#MainCamera/Stars_ParticleSystem", typeof(ParticleSystem), typeof(MeshRenderer));
		Make("/Root/#MainCamera/SunHightLight", typeof(SunHightLight));
		Make("/Root/SunFlare", typeof(LensFlare), typeof(Light));
		Make("/Root/SunFlare/Sub/GameFlare", typeof(LensFlare));
		Make("/Root/SunFlare/Sub/MenuFlare", typeof(LensFlare));
		Text("/Root/FPS", 0.02f, 0.97f);
		Make("/Root/BallShadow", typeof(MeshRenderer));
		Make("/Root/BallShadow/BallHilight", typeof(MeshRenderer));

		GameObject ball = Make("/Root/Ball", typeof(Rigidbody), typeof(SphereCollider), typeof(Ball));
		ball.rigidbody.mass = 1;
		ball.rigidbody.drag = 0.05f;
		ball.GetComponent<SphereCollider>().radius = 0.5f;
		// Rises from 1 at time 0 to 2 at time 1 and holds those values outside that range.
		ball.GetComponent<Ball>().m_MotorPitchCoefInAir = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 2));
		ball.transform.position = new Vector3(0, 1, 2);
		Make("/Root/Ball/Renderer", typeof(MeshFilter), typeof(MeshRenderer), typeof(BallRenderer));
		Make("/Root/Road", typeof(Road)).GetComponent<Road>().m_NightCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

		string hud = "/Root/HUD/";
		foreach (string name in new[] { "GO", "FinalScore", "RingPt", "V2/Speed", "V2/RingCounter", "V2/RingCountLabel", "V2/BallTime" })
		{
			Text(hud + name, 0.5f, 0.9f);
		}
		Texture(hud + "V2/UnderLineL", 0.4f, 0.85f, none);
		Texture(hud + "V2/UnderLineR", 0.6f, 0.85f, none);
		Texture(hud + "ic_action_replay", 0.9f, 0.85f, icon);
		Make(hud + "TouchLeftDebug");
		Make(hud + "TouchRightDebug");
		Text(hud + "InstructionTipGroup/InstructionTouch", 0.5f, 0.3f);
		Texture(hud + "InstructionTipGroup/InstructionBkg", 0.5f, 0.3f, none);
		Text(hud + "InstructionGroupText/InstructionGyro", 0.5f, 0.3f);
		Text(hud + "InstructionGroupText/InstructionTouch", 0.5f, 0.3f);
		Texture(hud + "InstructionGroupText/InstructionBkg", 0.5f, 0.3f, none);
		foreach (string name in new[] { "ic_action_playLeft", "ic_action_playRight", "ic_action_RoundLeft", "ic_action_RoundRight" })
		{
			Texture(hud + "InstructionTouchIcons/" + name, 0.5f, 0.5f, none);
		}

		string press = "/Root/#Screens/PressStart";
		Make(press, typeof(PressStartScreen));
		Make(press + "/RingMesh", typeof(MeshFilter));
		Text(press + "/LastScoreText", 0.5f, 0.1f);
		Make(press + "/MenuBackgroundBar", typeof(MeshFilter), typeof(MeshRenderer), typeof(MenuBackgroundBar));
		Make(press + "/PlayerName", typeof(PlayerName));
		Texture(press + "/TitleGroup/LeftOrange", 0.5f, 0.75f, new Rect(-300, -60, 600, 120));
		Texture(press + "/TitleGroup/LeftOrange/LeftOrangeGrad", 0.5f, 0.75f, none);
		foreach (string name in new[] { "_GameName0_GUI_Logo", "_GameName1_GUI_Text", "_GameName1b_GUI_Text" })
		{
			Text(press + "/TitleGroup/" + name, 0.5f, 0.75f);
		}
		string services = press + "/IconGroup/GameServices/";
		Text(services + "SignIn", 0.92f, 0.82f);
		Texture(services + "GameServices_Icon", 0.92f, 0.9f, icon);
		Texture(services + "Leaderboards_Icon", 0.92f, 0.75f, icon);
		Texture(services + "Achievements_Icon", 0.92f, 0.6f, icon);
		foreach (string name in new[] { "ic_action_headphones", "ic_action_volume_on", "ic_action_volume_muted" })
		{
			Texture(press + "/IconGroup/SFX/" + name, 0.08f, 0.1f, icon);
		}
		foreach (string name in new[] { "ic_action_Gyro", "ic_action_touchScreen" })
		{
			Texture(press + "/IconGroup/Gyro/" + name, 0.08f, 0.25f, icon);
		}

		string over = "/Root/#Screens/GameOver";
		Make(over, typeof(GameOverScreen));
		Make(over + "/MiniRingMesh", typeof(MeshFilter));
		Make(over + "/Leaderboards_Icon");
		Make(over + "/OK");
		Make(over + "/MileStoneUnderLine").transform.localPosition = new Vector3(0.5f, 0.6f, 0);
		Text(over + "/NewHiscore", 0.5f, 0.8f);
		Text(over + "/ScoreValue", 0.5f, 0.7f);
		Make(over + "/#[Instancied]");
		foreach (string name in new[] { "TimeText", "DistanceText", "JumpCountText", "MaxSpeedText" })
		{
			Text(over + "/TextGroup/" + name, 0.5f, 0.5f);
			Texture(over + "/TextGroup/" + name + "/Bkg", 0.5f, 0.5f, none);
		}
		// Made without Text, so its GUIText keeps the default text, font size and position.
		Make(over + "/OnGroundResultDisk", typeof(GUIText), typeof(ResultDisk));
		Text(over + "/InstructionGroupText/InstructionTouch", 0.5f, 0.2f);
		Texture(over + "/InstructionGroupText/InstructionBkg", 0.5f, 0.2f, new Rect(-300, -50, 600, 100));

		Make("/Root/#Screens/Exit", typeof(ExitScreen));
		Texture("/Root/#Screens/Exit/Group/ic_action_acceptBkg", 0.35f, 0.5f, new Rect(-100, -40, 200, 80));
		Texture("/Root/#Screens/Exit/Group/ic_action_cancelBkg", 0.65f, 0.5f, new Rect(-100, -40, 200, 80));

		Material shared = NewMaterial();
		GameObject section = Make("/Section", typeof(MeshFilter), typeof(MeshCollider), typeof(MeshRenderer));
		section.renderer.sharedMaterial = shared;
		Engine.RegisterPrefab(section);
		Engine.RegisterPrefab(Make("/Ring", typeof(Ring)));
		Engine.RegisterPrefab(Make("/Jump", typeof(MeshFilter), typeof(MeshCollider), typeof(MeshRenderer), typeof(Jump)));
		Engine.RegisterPrefab(Make("/Wall", typeof(MeshFilter), typeof(MeshRenderer), typeof(Wall)));
		Engine.RegisterPrefab(Make("/Fan", typeof(MeshFilter), typeof(MeshCollider), typeof(MeshRenderer), typeof(Fan)));
		Engine.RegisterPrefab(Make("/MileStoneText", typeof(GUIText), typeof(MileStoneText)));
		Engine.RegisterPrefab(Make("/MileStoneMark", typeof(GUITexture), typeof(MileStoneMark)));
	}
}
