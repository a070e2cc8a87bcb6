// Stand-in for the engine's GUI side (plain, own code): GUIElement, GUIText, GUITexture, GUI, GUILayout,
// Event and EventType. Nothing is drawn; the labels drawn in a frame are kept for the host.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	/// <summary>
	/// Its transform.position x, y is its viewport position (0..1).
	/// </summary>
	public class GUIElement : Behaviour
	{
		internal Vector2 screenOrigin
		{
			get
			{
				Vector3 p = transform.position;
				return new Vector2(p.x * Screen.width, p.y * Screen.height);
			}
		}
	}

	/// <summary>
	/// HitTest: a box anchored at its bottom-left corner, position * screen size + pixelOffset, of
	/// fontSize pixels per line high and fontSize / 2 per character of the longest line wide (rich
	/// text tags are not counted). A fontSize of 0 counts as 16.
	/// </summary>
	public class GUIText : GUIElement
	{
		public string text = "";
		public Color color = Color.white;
		public int fontSize;
		public Vector2 pixelOffset;

		public bool HitTest(Vector3 screenPosition)
		{
			float size = fontSize == 0 ? 16f : fontSize;
			string[] lines = Regex.Replace(text ?? "", "<[^>]*>", "").Split('\n');
			int chars = 0;
			foreach (string line in lines)
			{
				chars = Math.Max(chars, line.Length);
			}
			Vector2 o = screenOrigin + pixelOffset;
			return new Rect(o.x, o.y, chars * size * 0.5f, lines.Length * size).Contains(screenPosition);
		}
	}

	/// <summary>
	/// HitTest: inside position * screen size + pixelInset (a negative width or height flips the rectangle).
	/// </summary>
	public class GUITexture : GUIElement
	{
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset;
		public Texture texture;

		public bool HitTest(Vector3 screenPosition)
		{
			Vector2 o = screenOrigin;
			Rect r = new Rect(o.x + pixelInset.x, o.y + pixelInset.y, pixelInset.width, pixelInset.height);
			if (r.width < 0f)
			{
				r.x += r.width;
				r.width = -r.width;
			}
			if (r.height < 0f)
			{
				r.y += r.height;
				r.height = -r.height;
			}
			return r.Contains(screenPosition);
		}
	}

	public enum EventType
	{
		Repaint,
		Used,
	}

	public class Event
	{
		public static Event current { get; set; }

		public EventType type;
		public Vector2 mousePosition;
	}

	/// <summary>
	/// Label, Box and TextField add their text to frameLabels (cleared by the engine before each OnGUI pass).
	/// </summary>
	public static class GUI
	{
		public static readonly List<string> frameLabels = new List<string>();

		public static Color color = Color.white;
		public static Color backgroundColor = Color.white;
		public static Color contentColor = Color.white;

		public static void Label(Rect position, string text)
		{
			frameLabels.Add(text);
		}

		public static void Box(Rect position, string text)
		{
			frameLabels.Add(text);
		}

		public static string TextField(Rect position, string text)
		{
			frameLabels.Add(text);
			return text;
		}

		public static void BeginGroup(Rect position)
		{
		}

		public static void EndGroup()
		{
		}
	}

	public static class GUILayout
	{
		public static void Label(string text)
		{
			GUI.frameLabels.Add(text);
		}
	}
}
