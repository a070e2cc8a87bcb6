using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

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
	/// The lines that the `screen` command printed at the given second.
	/// </summary>
	public string Screen(int seconds)
	{
		string head = "== screen at " + seconds + ".00 s";
		int from = Output.IndexOf(head);
		if (from < 0)
		{
			return "";
		}
		int to = Output.IndexOf("== screen", from + head.Length);
		return Output.Substring(from, (to < 0 ? Output.Length : to) - from);
	}
}
