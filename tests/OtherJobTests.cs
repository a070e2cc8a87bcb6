#define DEBUG_INFO
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// The other jobs through the example: quick restart, exit menu, audio setting, game services, debug display;
/// and, on the engine stand-in in this process, the music slot and the profiler that they rest on.
/// </summary>
public class OtherJobTests
{
	/// <summary>
	/// Taps the screen centre (576, 360) at 3 s; the tests that need a run in progress start with
	/// it.
	/// </summary>
	const string mc_StartRun = "3 down 0 576 360\n3.1 up 0\n";
	/// <summary>
	/// Start of the sign-in button's line in a screen dump; the tests append "Sign In" or "Sign
	/// Out".
	/// </summary>
	const string mc_Signed = "/GameServices/SignIn: ";
	// The check value the game wrote for the number 1 (under AccumlatedDistanceKmCheck after a 642 m run).
	const string mc_CheckOf1 = "1229539592";

	/// <summary>
	/// Pointer 0 goes down at the given time and up 0.1 s later. The invariant culture keeps a dot
	/// in the times on any machine, so Tap(11.5, 1037, 612) gives "11.5 down 0 1037 612" and then
	/// "11.6 up 0".
	/// </summary>
	static string Tap(double seconds, int x, int y)
	{
		return string.Format(CultureInfo.InvariantCulture, "{0} down 0 {1} {2}\n{3} up 0\n", seconds, x, y, seconds + 0.1);
	}

	[Fact]
	public void QuickRestartEndsTheRunAndStartsANewOneWithoutResults()
	{
		// A short left turn takes the first ring.
		ExampleRun run = new ExampleRun(mc_StartRun + "4.9 down 1 200 300\n5.2 up 1\n11 screen\n" + Tap(11.5, 1037, 612) + "12 screen\n14 screen\n14.1 end\n");
		// The tap at (1037, 612) at 11.5 s is the quick restart, so the screen at 11 s is the last
		// one that still shows the ring.
		Assert.Contains("V2/RingCounter: 01", run.Screen(11));
		string ending = run.Screen(12);
		Assert.Contains("text /Root/HUD/FinalScore: 1", ending);
		Assert.DoesNotContain("/Root/HUD/V2/", ending);
		string next = run.Screen(14);
		Assert.DoesNotContain("FinalScore", next);
		Assert.DoesNotContain("RingCounter", next);
		Assert.DoesNotContain("#Screens", next);
		// BallTime falls while game time runs (see the exit-menu test), so a value above 18.5 at
		// 14 s means the countdown began again with the new run.
		Assert.True(ExampleRun.BallTime(next) > 18.5f, next);
		// The ring taken before the restart is still written to prefs.
		Assert.Equal("1", run.Prefs["score"]);
	}

	[Fact]
	public void ExitMenuStopsTimeHidesHudPausesSoundsAndCloses()
	{
		// Escape opens the menu at 7.5 s and closes it at 9.5 s. It opens again at 11 s, and this
		// time the tap at (749, 360) closes it.
		ExampleRun run = new ExampleRun(mc_StartRun + "7 screen\n7.5 key Escape\n8 screen\n9.5 key Escape\n10 screen\n11 key Escape\n" + Tap(11.5, 749, 360) + "12 screen\n12.1 end\n");
		string open = run.Screen(8);
		Assert.Contains("Exit/Group/ic_action_acceptBkg", open);
		Assert.DoesNotContain("/Root/HUD/", open);
		Assert.DoesNotContain("m_GameMusic", open);
		Assert.DoesNotContain("m_MotorSfx", open);
		// Music and motor sound come back after either way of closing.
		foreach (int second in new[] { 10, 12 })
		{
			string closed = run.Screen(second);
			Assert.DoesNotContain("Exit/Group", closed);
			Assert.Contains("audio /AudioManager/Music: m_GameMusic", closed);
			Assert.Contains("m_MotorSfx", closed);
		}
		// Open from 7.5 to 9.5 s and from 11 to 11.6 s: game time runs 1 s of 3, then 1.4 s of 2.
		Assert.InRange(ExampleRun.BallTime(run.Screen(7)) - ExampleRun.BallTime(run.Screen(10)), 0.85f, 1.15f);
		Assert.InRange(ExampleRun.BallTime(run.Screen(10)) - ExampleRun.BallTime(run.Screen(12)), 1.25f, 1.55f);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void ExitMenuAcceptQuitsSignedInOrNot(bool signIn)
	{
		// The tap at (1060, 648) is the sign-in button and is sent only when signIn is true; the
		// tap at (403, 360) accepts the exit.
		ExampleRun run = new ExampleRun((signIn ? Tap(2, 1060, 648) : "") + "3 key Escape\n" + Tap(4, 403, 360) + "5 screen\n6 end\n");
		Assert.Equal(signIn, run.Output.Contains("Loading game progress from the cloud."));
		Assert.Contains("Application.Quit", run.Output);
		// Quitting at about 4.1 s ends the run before the 5 s dump is written.
		Assert.DoesNotContain("== screen at 5", run.Output);
		Assert.DoesNotContain("Exception", run.Output);
	}

	[Fact]
	public void AudioIconCyclesAndTheChoiceIsSaved()
	{
		ExampleRun run = new ExampleRun(Tap(2.5, 92, 72) + "3 screen\n" + Tap(3.5, 92, 72) + "4 screen\n" + Tap(4.5, 92, 72) + "5 screen\n" + Tap(5.5, 92, 72) + "6 end\n");
		// The next test shows 0 playing everything, 1 only effects and 2 nothing. Starting from 0,
		// four taps step 1, 2, 0, 1, so the screens at 3, 4 and 5 s show on, muted, on, and 1 is
		// saved.
		string[] icons = { "volume_on", "volume_muted", "volume_on" };
		for (int i = 0; i < icons.Length; ++i)
		{
			string screen = run.Screen(3 + i);
			Assert.Contains("SFX/ic_action_" + icons[i], screen);
			Assert.Contains("SFX/ic_action_headphones", screen);
		}
		Assert.Equal("1", run.Prefs["audio"]);
	}

	[Theory]
	[InlineData("0", true, true)]
	[InlineData("1", false, true)]
	[InlineData("2", false, false)]
	public void SavedAudioChoiceIsRestoredAtStart(string audio, bool music, bool sfx)
	{
		// The prefs act as the saved state; the 2 s dump shows the menu before the start tap.
		ExampleRun run = new ExampleRun("2 screen\n" + mc_StartRun + "7 screen\n7.1 end\n", new Dictionary<string, string> { { "audio", audio } });
		Assert.Contains(audio == "2" ? "ic_action_volume_muted" : "ic_action_volume_on", run.Screen(2));
		string playing = run.Screen(7);
		Assert.Equal(music, playing.Contains("m_GameMusic"));
		Assert.Equal(sfx, playing.Contains("m_MotorSfx"));
	}

	[Fact]
	public void ADestroyedMusicSourceLeavesTheSlotToTheNextOne()
	{
		GameObject manager = new GameObject("AudioManager");
		manager.AddComponent<AudioSrcManager>();
		GameObject music = new GameObject("Music");
		music.AddComponent<AudioSource>();
		music.AddComponent<MusicSrc>();
		Engine.StartScene();
		Engine.RunFrame();
		// The first source is destroyed only after a frame, so the manager has already seen it.
		Object.Destroy(music);
		GameObject next = new GameObject("NextMusic");
		next.AddComponent<AudioSource>();
		next.AddComponent<MusicSrc>();
		AudioSrcManager.instance.PlayMusic(new AudioClip("song", 60));
		Assert.True(next.audio.isPlaying);
		Object.Destroy(manager);
		Object.Destroy(next);
	}

	[Fact]
	public void SignInShowsTheIconsLoadsMergesSavesAndOpensTheUIs()
	{
		// Signing in at 2.5 s brings up the two service icons; the taps at y 540 and 432 open the
		// leaderboard and achievements UIs.
		ExampleRun run = new ExampleRun("2 screen\n" + Tap(2.5, 1060, 648) + "3 screen\n" + Tap(3.5, 1060, 540) + Tap(4.5, 1060, 432) + "5 end\n");
		Assert.Contains(mc_Signed + "Sign In", run.Screen(2));
		Assert.DoesNotContain("Leaderboards_Icon", run.Screen(2));
		string signed = run.Screen(3);
		Assert.Contains(mc_Signed + "Sign Out", signed);
		Assert.Contains("GameServices/Leaderboards_Icon", signed);
		Assert.Contains("GameServices/Achievements_Icon", signed);
		foreach (string line in new[] { "Loading game progress from the cloud.", "Merging with existing game progress.", "Saving progress to the cloud...", "Game services: leaderboard UI shown", "Game services: achievements UI shown" })
		{
			Assert.Contains(line, run.Output);
		}
		Assert.Equal("1", run.Prefs["auto-connect"]);
	}

	[Fact]
	public void AutoSignInPostsBestsAndAchievementsThenTheIconSignsOut()
	{
		// Best score 1 and the Score25 achievement earned but not yet sent (bit 0), both with the check value of 1.
		Dictionary<string, string> prefs = new Dictionary<string, string> { { "auto-connect", "1" }, { "score", "1" }, { "scoreCheck", mc_CheckOf1 }, { "achievement", "1" }, { "achievementCheck", mc_CheckOf1 } };
		// Auto-connect signs in before the first dump. The tap at 31 s follows the run, and the
		// tap at 34.5 s hits the sign button.
		ExampleRun run = new ExampleRun("2 screen\n" + mc_StartRun + "30 screen\n" + Tap(31, 576, 360) + "34 screen\n" + Tap(34.5, 1060, 648) + "35 screen\n35.1 end\n", prefs);
		Assert.Contains(mc_Signed + "Sign Out", run.Screen(2));
		int started = run.Output.IndexOf("== screen at 2.00 s");
		// IndexOf gives -1 when the line is missing, so this range checks both that the line
		// exists and that it comes before the 2 s dump.
		Assert.InRange(run.Output.IndexOf("Game services: achievement PLAY_GAMES_ACHIEVEMENT_ID_SCORE_25 progress 100"), 0, started);
		Assert.InRange(run.Output.IndexOf("Game services: score 1 posted to LEADERBOARD_SCORE_ID"), 0, started);
		// After the run: its distance, jumps and top speed are the new bests.
		string after = run.Output.Substring(started, run.Output.IndexOf("== screen at 30.00 s") - started);
		// The distance saved in prefs is the number logged and posted, line after line.
		Assert.Contains("Post dist:" + run.Prefs["distance"] + "\nGame services: score " + run.Prefs["distance"] + " posted to LEADERBOARD_DISTANCE_ID", after);
		Assert.Contains("posted to LEADERBOARD_SPEED_ID", after);
		Assert.Contains(mc_Signed + "Sign Out", run.Screen(34));
		Assert.Contains(mc_Signed + "Sign In", run.Screen(35));
		Assert.DoesNotContain("Leaderboards_Icon", run.Screen(35));
		Assert.Equal("0", run.Prefs["auto-connect"]);
	}

	[Fact]
	public void DebugDisplayCyclesPausesAndTakesScreenshots()
	{
		// D at 6.5 s shows display 1, the tap at (20, 700) moves it to 2, and D at 8.5 s turns it
		// off. The taps at (1130, 700) pause at 9.5 s and resume at 11.5 s, and F12 takes a
		// screenshot.
		ExampleRun run = new ExampleRun(mc_StartRun + "6 screen\n6.5 key D\n7 screen\n" + Tap(7.5, 20, 700) + "8 screen\n8.5 key D\n9 screen\n"
			+ Tap(9.5, 1130, 700) + "10 screen\n11 screen\n" + Tap(11.5, 1130, 700) + "12 screen\n12.5 key F12\n13 end\n");
		const string fps = "text /Root/FPS: Fps:";
		Assert.Contains(fps, run.Screen(6));
		Assert.DoesNotContain("label:", run.Screen(6));
		string one = run.Screen(7);
		Assert.DoesNotContain(fps, one);
		foreach (string label in new[] { "label: 1 w:1152 h:720", "Ball col time:", "CurSection:" })
		{
			Assert.Contains(label, one);
		}
		string two = run.Screen(8);
		foreach (string label in new[] { "label: 2 w:1152 h:720", "TimeScale:1", ": Tot resources", ": Meshes", "label: Tot:", "Ball col time:" })
		{
			Assert.Contains(label, two);
		}
		Assert.Contains(fps, run.Screen(9));
		Assert.DoesNotContain("label:", run.Screen(9));
		// Paused from 9.5 s, so the ball time does not move between 10 and 11 s.
		Assert.Equal(ExampleRun.BallTime(run.Screen(10)), ExampleRun.BallTime(run.Screen(11)));
		// Play resumes at about 11.5 to 11.6 s, so only about 0.4 to 0.5 s of game time passes
		// before 12 s.
		Assert.InRange(ExampleRun.BallTime(run.Screen(11)) - ExampleRun.BallTime(run.Screen(12)), 0.25f, 0.55f);
		Assert.Contains("Application.CaptureScreenshot(Screenshot/Screenshot_", run.Output);
	}

	[Fact]
	public void ProfilerAddsUpOnlyThisFramesFixedLoops()
	{
		// Awake sets up the profiler and LateUpdate closes a first frame, so the loop below is
		// recorded as an earlier frame.
		MyProfiler.Awake();
		MyProfiler.LateUpdate();
		// An earlier frame leaves a slow "Step" in fixed slot 4.
		for (int i = 0; i < 5; ++i)
		{
			int e = MyProfiler.StartPoint(true, "Step");
			System.Threading.Thread.Sleep(i == 4 ? 100 : 0);
			MyProfiler.StopPoint(e);
		}
		MyProfiler.LateUpdate();
		// This frame: two fixed loops of Step and Other, the second cut short after Step (slots 0 to 2).
		foreach (string name in new[] { null, "Step", "Other", null, "Step" })
		{
			if (name == null)
				MyProfiler.FixedUpdate();
			else
				MyProfiler.StopPoint(MyProfiler.StartPoint(true, name));
		}
		MyProfiler.LateUpdate();
		// Debug display 1 makes OnGUI draw its labels. Both statics are reset afterwards so later
		// tests start clean.
		MyDebug.ms_DebugDisplay = 1;
		Event.current = new Event();
		GUI.frameLabels.Clear();
		MyProfiler.OnGUI();
		MyDebug.ms_DebugDisplay = 0;
		Assert.NotEmpty(GUI.frameLabels);
		// Slot 4 alone took 100 ms, so every "Tot:" staying within 50 ms shows that slot from the
		// earlier frame was not added in.
		Assert.All(GUI.frameLabels, label => Assert.InRange(float.Parse(label.Replace("Tot:", ""), CultureInfo.InvariantCulture), 0, 50));
	}
}
