using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Runs the built example (the game's own start) as a process in a fresh working directory with an
/// input script, and gives back what it printed and its PlayerPrefs file.
/// </summary>
public class ExampleRun
{
	public string Output;
	public Dictionary<string, string> Prefs = new Dictionary<string, string>();

	public ExampleRun(string script, Dictionary<string, string> prefs = null)
	{
		string dir = Path.Combine(Path.GetTempPath(), "example-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		if (prefs != null)
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> pair in prefs)
			{
				lines.Add(pair.Key + "=" + pair.Value);
			}
			File.WriteAllLines(Path.Combine(dir, "PlayerPrefs.txt"), lines);
		}
		File.WriteAllText(Path.Combine(dir, "script.txt"), script);
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Example.dll") + "\" script.txt");
		start.WorkingDirectory = dir;
		start.RedirectStandardOutput = true;
		using (Process process = Process.Start(start))
		{
			Output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
		}
		string prefsPath = Path.Combine(dir, "PlayerPrefs.txt");
		if (File.Exists(prefsPath))
		{
			foreach (string line in File.ReadAllLines(prefsPath))
			{
				int i = line.IndexOf('=');
				Prefs[line.Substring(0, i)] = line.Substring(i + 1);
			}
		}
		Directory.Delete(dir, true);
	}

	/// <summary>
	/// The lines that the `screen` command printed at that time.
	/// </summary>
	public string Screen(double seconds)
	{
		string head = "== screen at " + seconds.ToString("0.00", CultureInfo.InvariantCulture) + " s";
		int from = Output.IndexOf(head);
		Assert.True(from >= 0, head + " missing in\n" + Output);
		int to = Output.IndexOf("== screen", from + head.Length);
		return Output.Substring(from, (to < 0 ? Output.Length : to) - from);
	}

	/// <summary>
	/// The HUD's play time (BallTime m:ss.s) on a screen, in seconds.
	/// </summary>
	public static float BallTime(string screen)
	{
		Match m = Regex.Match(screen, @"BallTime: (\d+):(\d+\.\d)");
		Assert.True(m.Success, screen);
		return int.Parse(m.Groups[1].Value) * 60 + float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
	}
}
