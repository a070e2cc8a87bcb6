/*
 * Plays scripted sessions of the example game and checks what the screen, audio and saved
 * preferences show at set times. Each ExampleRun takes a script of timed lines and optional
 * starting preferences. The lines are touch down or up with a finger id and position, a screen
 * capture, or an end. It exposes the captured screens by time and the preferences left afterwards.
 * The tests follow the title, a tap that starts a run, the run ending by itself, the results, the
 * return to the title, and whether a saved score is shown only with its matching check value.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The start jobs through the example: title, a run, game over, results, back to the title, saved progress.
/// </summary>
public class StartJobTests
{
	/// <summary>
	/// BestScore reads the digits that follow this prefix, up to the closing bold tag.
	/// </summary>
	const string mc_BestScore = "text /Root/#Screens/PressStart/LastScoreText: Local best score: <color=#FFFFFFFF><b>";
	/// <summary>
	/// Finger 3 goes down at (576, 360) at 3 s and lifts at 3.1 s: one tap.
	/// </summary>
	const string mc_TapCentre = "3 down 0 576 360\n3.1 up 0\n";

	[Fact]
	public void TitleShowsTheSavedBestScore()
	{
		ExampleRun run = new ExampleRun("2 screen\n2.1 end\n");
		string title = run.Screen(2);
		// With no saved preferences, the title shows a best score of 0 and nothing from the HUD.
		Assert.Equal(0, BestScore(title));
		Assert.Contains("SignIn: Sign In", title);
		Assert.DoesNotContain("/Root/HUD/", title);
	}

	[Fact]
	public void TapOnTheTitleStartsARun()
	{
		ExampleRun run = new ExampleRun(mc_TapCentre + "5 screen\n6 screen\n6.1 end\n");
		string first = run.Screen(5);
		string second = run.Screen(6);
		Assert.DoesNotContain("PressStart", second);
		Assert.Contains("audio /AudioManager/Music: m_GameMusic", second);
		Assert.Contains("text /Root/HUD/V2/Speed:", second);
		// The captures are one second apart, so a ball time between 10 and 20 should drop by about
		// one.
		float before = ExampleRun.BallTime(first);
		float after = ExampleRun.BallTime(second);
		Assert.InRange(before, 10, 20);
		Assert.InRange(before - after, 0.9f, 1.1f);
	}

	static int BestScore(string screen)
	{
		Match m = Regex.Match(screen, Regex.Escape(mc_BestScore) + @"(\d+)</b>");
		// When the line is missing, the test fails with the whole screen as its message.
		Assert.True(m.Success, screen);
		return int.Parse(m.Groups[1].Value);
	}

	[Fact]
	public void RunEndsByItselfThenResultsThenTitle()
	{
		ExampleRun run = new ExampleRun(mc_TapCentre + "6 screen\n16 screen\n30 screen\n32 down 0 576 360\n32.1 up 0\n36 screen\n36.1 end\n");
		// The restart icon stays faint on the road and fades in after 2.8 s in the air.
		const string restart = "texture /Root/HUD/ic_action_replay: x 1004.7999 y 580 w 64 h 64 alpha ";
		Assert.Contains(restart + "0.10", run.Screen(6));
		Assert.Contains(restart + "0.50", run.Screen(16));
		string results = run.Screen(30);
		foreach (string label in new[] { "ScoreValue:", "Time:", "Distance:", "Jump:", "Max speed:" })
		{
			Assert.Contains(label, results);
		}
		// The results screen at 30 s has no music entry.
		Assert.DoesNotContain("audio /AudioManager/Music", results);
		// Each stat is saved together with its Check key.
		foreach (string key in new[] { "score", "distance", "jump", "speed" })
		{
			Assert.True(run.Prefs.ContainsKey(key) && run.Prefs.ContainsKey(key + "Check"), key);
		}
		Assert.True(int.Parse(run.Prefs["distance"]) > 100);
		// After the second tap at 32 s, the title shows the saved score as the best score.
		Assert.Equal(int.Parse(run.Prefs["score"]), BestScore(run.Screen(36)));
	}

	[Fact]
	public void SavedScoreIsShownOnlyWithItsCheckValue()
	{
		ExampleRun played = new ExampleRun(mc_TapCentre + "30 end\n");
		// The distance from a real run and its check value form a matching pair, reused here for
		// the score key.
		string distance = played.Prefs["distance"];
		string check = played.Prefs["distanceCheck"];

		// A score and the check value the game wrote for the same number elsewhere: intact.
		ExampleRun intact = new ExampleRun("2 screen\n2.1 end\n", new Dictionary<string, string> { { "score", distance }, { "scoreCheck", check } });
		Assert.Equal(int.Parse(distance), BestScore(intact.Screen(2)));

		// Appending a digit to the score without changing its check value makes the title show 0.
		ExampleRun edited = new ExampleRun("2 screen\n2.1 end\n", new Dictionary<string, string> { { "score", distance + "1" }, { "scoreCheck", check } });
		Assert.Equal(0, BestScore(edited.Screen(2)));
	}
}
