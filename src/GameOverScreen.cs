/*
 * Shows the end-of-run results from the ball's stats and waits for the player to dismiss them.
 * OnEnable fills the stat texts, picks at most one instruction or store rating prompt, and lays
 * out ring-count milestone labels and marks reserved from two pools. Start caches the child
 * objects and then deactivates the screen, so later enables rerun OnEnable with those caches in
 * place. Update waits until no key is held, commits progress and achievements once, and then
 * animates the fade-ins until Escape or a touch release sets the done counter to 2, which IsDone
 * reports. OnDisable restores the road plane colour and the flare state saved on enable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameOverScreen : MonoBehaviour {

	GUIText m_TimeText;
	GUIText m_DistanceText;
	GUIText m_JumpCountText;
	GUIText m_MaxSpeedText;
	public Color m_BkgPlaneColor = Color.white;
	/// <summary>
	/// Backgrounds of the four stat texts, in the order Start adds them; Update staggers each fade
	/// by its index and reaches the owning text through the background's parent.
	/// </summary>
	List<GUITexture> m_Bkgs = new List<GUITexture>(16);
	/// <summary>
	/// Flare state returned by EnableSubFlare(false) in OnEnable and passed back in OnDisable; it
	/// starts true, so a disable before any enable passes true.
	/// </summary>
	bool m_bBakEnableFlare = true;

	private MileStoneTextPool	m_MileStoneTextPool;
	private MileStoneMarkPool	m_MileStoneMarkPool;

	private GameObject m_MiniRingGO;
	private GameObject m_LeaderboardIconGO;
	private GameObject m_NewHiscoreGO;
	private GameObject m_InstructionBkgGO;
	private GameObject m_InstructionGroupTextGO;
	private GUIText m_InstructionText;
	private string m_InstructionDefaultText;
	private ResultDisk m_ResultDisk;
	/// <summary>
	/// 0 until progress is committed, 1 while the results are shown, 2 once dismissed.
	/// </summary>
	private int m_DoneCount = 0;
	private bool m_IntroSoundDone = false;
	/// <summary>
	/// Set only when the rating prompt is chosen; it makes a touch on the instruction background
	/// open the store page instead of dismissing the screen.
	/// </summary>
	private bool m_bAskForReview = false;

	/// <summary>
	/// Enable time; the intro sound check and the staggered fades measure from it.
	/// </summary>
	private float m_StartTime;

	public static GameOverScreen instance {
		get;
		protected set;
	}

	protected void OnGUI () {
		if ( Debug.isDebugBuild ) {
		}
	}

	public void Awake () {
		
		instance = this;

		m_MileStoneTextPool = new MileStoneTextPool();
		m_MileStoneMarkPool = new MileStoneMarkPool();
	}

	public void OnDestroy () {
		instance = null;
	}

	void Start () {
		m_MiniRingGO = transform.Find("MiniRingMesh").gameObject;
		m_LeaderboardIconGO = transform.Find("Leaderboards_Icon").gameObject;
		m_NewHiscoreGO = transform.Find("NewHiscore").gameObject;

		Transform textGroupT = transform.FindChild("TextGroup");
		m_TimeText = textGroupT.FindChild("TimeText").guiText;
		m_DistanceText = textGroupT.FindChild("DistanceText").guiText;
		m_JumpCountText = textGroupT.FindChild("JumpCountText").guiText;
		m_MaxSpeedText = textGroupT.FindChild("MaxSpeedText").guiText;

		m_Bkgs.Add(m_TimeText.transform.Find("Bkg").guiTexture);
		m_Bkgs.Add(m_DistanceText.transform.Find("Bkg").guiTexture);
		m_Bkgs.Add(m_JumpCountText.transform.Find("Bkg").guiTexture);
		m_Bkgs.Add(m_MaxSpeedText.transform.Find("Bkg").guiTexture);

		m_ResultDisk = transform.FindChild("OnGroundResultDisk").GetComponent<ResultDisk>();

		m_InstructionGroupTextGO = transform.FindChild("InstructionGroupText").gameObject;
		m_InstructionText = m_InstructionGroupTextGO.transform.FindChild("InstructionTouch").guiText;
		// Keeps the scene's own instruction text so that each enable can restore it before a
		// custom message may replace it.
		m_InstructionDefaultText = m_InstructionText.text;
		m_InstructionBkgGO = m_InstructionGroupTextGO.transform.FindChild("InstructionBkg").gameObject;

		// Hidden once the children are cached; showing the screen again means enabling it, which
		// reruns OnEnable.
		gameObject.SetActive(false);
	}

	public bool IsDone () {
		return m_DoneCount >= 2;
	}

	void OnDisable () {
		// Undoes the plane colour set in OnEnable; Road.instance is null-checked because it can be
		// absent here.
		if ( null != Road.instance ) {
			Road.instance.ResetPlaneColor();
		}

		
		Game.instance.EnableSubFlare(m_bBakEnableFlare);
	}

	void OnEnable () {
		
		// Reset before the early returns, so a screen with no ball or no stats still starts
		// undone.
		m_DoneCount = 0;

		if ( null == Ball.instance ) {
			return;
		}

		Ball.Stats stats = Ball.instance.GetStats();
		if ( null == stats ) {
			return;
		}

		if ( null != Road.instance ) {
			Road.instance.SetPlaneColor(m_BkgPlaneColor);
		}

		// EnableSubFlare's return value is stored while the flare is switched off, for OnDisable
		// to pass back.
		m_bBakEnableFlare = Game.instance.EnableSubFlare(false);

		m_StartTime = Time.time;

		m_NewHiscoreGO.SetActive(false);

		m_bAskForReview = false;

		if ( null != m_LeaderboardIconGO ) {
			m_LeaderboardIconGO.SetActive(false);
		}
		transform.FindChild("OK").gameObject.SetActive(false);

		m_InstructionText.text = m_InstructionDefaultText;

		bool bInstructionOK = false;

		// The checks run in order and the first match wins; a ball that never braked keeps the
		// default text restored above.
		if ( Ball.instance.HasNeverUsedBrake() ) {
			bInstructionOK = true;
		}
		else if ( Ball.instance.AutoSetNeedJumpInstruction() ) {
			bInstructionOK = true;
			m_InstructionText.text = "\n\t\t\t\tUse <color=#ff8500ff>ramps</color> to jump through rings, \n\t\t\t\t<color=#FFFFFFff>score points</color> and extend your play time.\n\t\t\t\t";
		}
		else if ( Ball.instance.AutoSetNeedOrangeLineInstruction() ) {
			bInstructionOK = true;
			m_InstructionText.text = "\n\t\t\t\tStay on the <color=#ff8500ff>orange line</color> \n\t\t\t\tto <color=#FFFFFFff>boost</color> your speed !\n\t\t\t\t";
		}
		else if ( stats.m_PillarCount <= 0 && stats.m_RingCount > 10 && UnityEngine.Random.value < 0.1f ) {
			m_InstructionText.text = "\n\t\t\t\tTip:\n\t\t\t\tcollide with a <color=#ff8500ff>pillar</color> to <color=#FFFFFFff>respawn</color> on the road.\n\t\t\t\t";
			bInstructionOK = true;
		}
		else {
			GameProgress progress = GameProgressManager.Instance.Progress;
			if ( stats.m_RingCount > 10 ) {
				// With -1 the check below never passes, because Random.value is never negative; so
				// under 25 accumulated km no rating prompt appears.
				float p = -1f;
				if ( progress.AccumulatedPlayedDistanceKm > 300 ) {
					p = (1f/6f);
				}
				else if ( progress.AccumulatedPlayedDistanceKm > 100 ) {
					p = (1f/8f);
				}
				else if ( progress.AccumulatedPlayedDistanceKm > 25 ) {
					p = (1f/10f);
				}

				if ( UnityEngine.Random.value <= p ) {
					bInstructionOK = true;
					m_InstructionText.text = "\n\t\t\t\tI'm glad you like this game ! Thanks !!\n\t\t\t\tPlease <color=#ff8500ff>tap here</color>, to <color=#FFFFFFff>leave a positive review</color> on Store...\n\t\t\t\t";
					m_bAskForReview = true;
				}
			}
		}

		// The whole instruction group is hidden when no case above picked a text.
		m_InstructionGroupTextGO.SetActive(bInstructionOK);

		transform.FindChild("ScoreValue").GetComponent<GUIText>().text = " <b>" + Ball.FormatRingCounterText(stats.m_RingCount) + "</b>";

		float cpuOnGround = CpuOnGroundStat();
		m_ResultDisk.Reset(cpuOnGround);
		// A ratio of 0, which CpuOnGroundStat returns for fewer than two jumps, hides the disk.
		m_ResultDisk.gameObject.SetActive(cpuOnGround > 0f);

		const string defaultColor = "<color=#616969FF>";
		m_TimeText.text = defaultColor + "Time:</color><b> " + Ball.FormatTime(stats.m_TotTime) + "</b>s";
		// Distance is truncated to whole metres, so 1234.9 shows as 1234.
		m_DistanceText.text = defaultColor + "Distance:</color><b> " + ((int)stats.m_TotDistance).ToString(string.Empty) + "</b>m";
		m_JumpCountText.text = defaultColor + "Jump:</color><b> " + (stats.m_JumpCount) + "</b>";
		// The ".0" format keeps one decimal, so 12.34 shows as 12.3.
		m_MaxSpeedText.text = defaultColor + "Max speed:</color><b> " + (stats.m_MaxSpeed.ToString(".0")) + "</b>m/s";

		Vector3 mileStoneUnderLinePos = transform.FindChild("MileStoneUnderLine").transform.localPosition;

		// Returns the previous enable's labels and marks to the pools before new ones are
		// reserved.
		m_MileStoneTextPool.FreeAll();
		m_MileStoneMarkPool.FreeAll();

		int mileStoneMax = stats.m_RingCountMileStone.Count;

		int drawStep;
		int nbToDraw;

		{
			// Halves the count and doubles the step until the count fits the text pool. Example
			// with a capacity of 64: 200 milestones become 100 and then 50, so drawStep is 4 and
			// indices 0, 4, ..., 196 give 50 labels.
			int n = mileStoneMax;
			int powof2 = 1;
			while ( n > m_MileStoneTextPool.GetCapacity() ) {
				n /= 2;
				powof2 *= 2;
			}

			drawStep = powof2;
			nbToDraw = n;
		}

		for ( int mileStoneIndex = 0 ; mileStoneIndex < mileStoneMax ; mileStoneIndex += drawStep ) {
			MileStoneText ts = m_MileStoneTextPool.Reserve();
			if ( null == ts ) {
				// Stops placing milestones once the pool has nothing left to reserve.
				break;
			}

			ts.guiText.text = "<b>" + stats.m_RingCountMileStone[mileStoneIndex].ToString() + "</b>";

			// The position among drawn labels.
			int apparentIndex = mileStoneIndex / drawStep;
			float x;
			// A single label gets x = 1 and lands at the right end; otherwise labels spread evenly
			// over 0..1. For example, 5 labels get 0, 0.25, 0.5, 0.75 and 1.
			if ( 1 == nbToDraw ) {
				x = (float)(apparentIndex + 1) / (float)nbToDraw;
			}
			else {
				x = (float)(apparentIndex) / Mathf.Max((float)(nbToDraw-1), 1f);
			}

			// Maps 0..1 into 0.1..0.9, so the 5-label example sits at 0.1, 0.3, 0.5, 0.7 and 0.9.
			x = 0.1f + 0.8f * x;

			// Even labels sit 0.02 above the underline and odd labels 0.02 below it, so
			// neighbouring labels alternate while the marks stay on the line.
			float yo = 0.02f * ((apparentIndex & 1) == 0 ? 1f : -1f);

			ts.transform.localPosition =
				new Vector3(
					x,
					mileStoneUnderLinePos.y + yo,
					mileStoneUnderLinePos.z
				);

			// The mark is reserved after its label; if the mark pool runs out, that last label
			// stays without a mark and the loop ends.
			MileStoneMark ms = m_MileStoneMarkPool.Reserve();
			if ( null == ms ) {
				break;
			}

			ms.transform.localPosition =
				new Vector3(
					x,
					mileStoneUnderLinePos.y,
					mileStoneUnderLinePos.z
				);
		}

		// Lets Update play the game-over sound once for this showing.
		m_IntroSoundDone = false;
	}

	void TestDrawMesh () {
	}
	
	/// <summary>
	/// Gives the share of the run's total time spent not in the air, for example 60 s total with 15
	/// s airborne gives 0.75. It is 0 below two jumps, and it feeds both the result disk and the
	/// GroundMaster threshold of 0.8.
	/// </summary>
	static float CpuOnGroundStat () {
		Ball.Stats stat = Ball.instance.GetStats();
		if ( stat.m_JumpCount < 2 ) {
			return 0f;
		}

		return 1f - (stat.m_InAirTime / stat.m_TotTime);
	}

	/// <summary>
	/// Adds this run's distance to the accumulated total and writes that score, grants the
	/// achievements whose thresholds are met, raises each stored best that the run beats, and
	/// commits through GameOver. It returns true only when the ring count strictly exceeds the
	/// stored TotalScore, so a tie is not a new hiscore.
	/// </summary>
	public static bool UpdateLeaderboardAndAchievement () {
		bool bKeep = false;

		// Manage progress
		GameProgress progress = GameProgressManager.Instance.Progress;
		Ball.Stats stat = Ball.instance.GetStats();

		progress.AddAccumulatedPlayedDistance(stat);
		progress.WriteAScore(GameProgress.EScore.AccKm);

		if( stat.m_JumpCount >= 100 ) {
			progress.AddAchievement(GameProgress.Achievement.JumpExpert);
		}
		if( stat.m_MaxSpeed >= 90f ) { // 324 km/h
			progress.AddAchievement(GameProgress.Achievement.SpeedDemon);
		}

		if( stat.m_TotDistance >= 20000f ) { // 20 km
			progress.AddAchievement(GameProgress.Achievement.LongDistanceRunner);
		}
		if( CpuOnGroundStat() >= 0.8f ) {
			progress.AddAchievement(GameProgress.Achievement.GroundMaster);
		}

		int ringCount = stat.m_RingCount;
		if ( ringCount > progress.TotalScore ) {
			bKeep = true;
			progress.TotalScore = ringCount;
		}
		
		// Rounded up, so 1234.2 m is stored as 1235.
		int totalDistance = Mathf.CeilToInt(stat.m_TotDistance);
		if ( totalDistance > progress.TotalDistance ) {
			progress.TotalDistance = totalDistance;
		}
		int totalJump = stat.m_JumpCount;
		if ( totalJump > progress.TotalJump ) {
			progress.TotalJump = totalJump;
		}
		// Max speed is scaled by mc_SpeedFixedPointScale and floored, so the best is stored and
		// compared as an integer.
		int totalSpeed_FixedPoint = Mathf.FloorToInt(stat.m_MaxSpeed * GameProgress.mc_SpeedFixedPointScale);
		if ( totalSpeed_FixedPoint > progress.TotalSpeed_FixedPoint ) {
			progress.TotalSpeed_FixedPoint = totalSpeed_FixedPoint;
		}

		// The thresholds add up: 120 rings grants Score25, Score50 and Score100 in the same run.
		if ( ringCount >= 25 ) {
			progress.AddAchievement(GameProgress.Achievement.Score25);
		}
		if ( ringCount >= 50 ) {
			progress.AddAchievement(GameProgress.Achievement.Score50);
		}
		if ( ringCount >= 100 ) {
			progress.AddAchievement(GameProgress.Achievement.Score100);
		}
		if ( ringCount >= 200 ) {
			progress.AddAchievement(GameProgress.Achievement.Score200);
		}
		if ( ringCount >= 500 ) {
			progress.AddAchievement(GameProgress.Achievement.Score500);
		}

		// Commit progress
		GameProgressManager.Instance.GameOver();
		
		return bKeep;
	}

	void Update () {

		// Nothing advances while the exit screen is up.
		if ( ExitScreen.IsEnable() ) {
			return;
		}

		if ( m_DoneCount == 0 ) {

			// Progress is committed only on a frame with no key held, and only once per showing,
			// since the counter then leaves 0; the return keeps the rest of Update for later
			// frames.
			if ( !Game.instance.IsAnyKey() ) {
				if ( UpdateLeaderboardAndAchievement() ) {
					m_NewHiscoreGO.SetActive(true);
				}
				
				// for showing the skip work
				m_DoneCount = 1;
			}

			return;
		}

		// The elapsed time is never negative after enable, so the sound plays on the first frame
		// after the commit.
		if ( !m_IntroSoundDone && (Time.time - m_StartTime) >= 0f ) {
			MainAudioManager.instance.PlayGameOver();
			m_IntroSoundDone = true;
		}

		if ( m_NewHiscoreGO.activeSelf ) {
			Color c = m_NewHiscoreGO.guiText.color;
			// Sine cubed swings between -1 and 1, so alpha cycles between 0 and 2 about every 1.57
			// s, making the hiscore text blink.
			c.a = 1f - Mathf.Pow( Mathf.Sin(Time.time * 4f), 3f );
			m_NewHiscoreGO.guiText.color = c;
		}

		m_MiniRingGO.GetComponent<MeshFilter>().mesh = Ring.GetSawCircleMesh(false);
		m_MiniRingGO.transform.localRotation = Quaternion.AngleAxis(Time.time * -10f, Vector3.forward);
		Vector3 lpos = m_MiniRingGO.transform.localPosition;
		// Puts the ring at the world x of a point half a screen width to the left of the screen's
		// left edge, at the ring's own depth.
		lpos.x = Camera.main.ScreenToWorldPoint(new Vector3(-Screen.width * 0.5f, 0f, lpos.z)).x;
		m_MiniRingGO.transform.localPosition = lpos;

		// Color Bar // Score Bar // ...
		for ( int i = 0 ; i < m_Bkgs.Count ; i++ ) {
			Color c = m_Bkgs[i].color;
			// Fade example: background i starts 0.5 + i/6 s after enable and takes about 1.67 s to
			// finish, so the first one is full at about 2.17 s. Backgrounds stop at 0.25 alpha
			// while their texts reach 1.
			float alpha = Mathf.Clamp01( (Time.time - (m_StartTime + 0.5f)) * 0.6f - i * 0.1f );
			c.a = alpha * 0.25f;
			m_Bkgs[i].color = c;

			GUIText gt = m_Bkgs[i].transform.parent.gameObject.guiText;
			c = gt.color;
			c.a = alpha;
			gt.color = c;
		}

		// The previous value lets the beep sound only on the frame that the screen becomes done.
		int oldDoneCount = m_DoneCount;

		if ( Input.GetKeyUp(KeyCode.Escape) ) {
			m_DoneCount = 2;
		}
		else {
			// Only finger id 0 is checked, and only its release counts.
			InputTouch.Touch t = TouchManager.instance.SearchTouchWithFingerId(0);
			if ( null != t ) {
				if ( t.IsTouchUp() ) {
					bool doneForReview = false;
					if ( m_bAskForReview ) {
						// While the rating prompt is shown, a release on the instruction
						// background opens the store page and leaves the screen up; any other
						// release dismisses it.
						if ( m_InstructionBkgGO.guiTexture.HitTest(t.position) ) {
							Application.OpenURL("market://details?id=com.TalveLin.SpeedOfTime");
							doneForReview = true;
						}
					}

					if ( ! doneForReview ) {
						m_DoneCount = 2;
					}
				}
			}
		}

		if ( m_DoneCount == 2 && oldDoneCount != m_DoneCount ) {
			MainAudioManager.instance.PlayBeep0();
		}
	}
}
