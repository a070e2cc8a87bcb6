using System;
using System.Collections.Generic;
using UnityEngine;

using GooglePlayGames;
using GooglePlayGames.BasicApi;

/// <summary>
/// Singleton that holds local progress and handles the Play Games cloud-state callbacks for load,
/// save and conflict.
/// </summary>
public class GameProgressManager : GooglePlayGames.BasicApi.OnStateLoadedListener
{
	static private GameProgressManager sInstance;
	private int mLevel = 0;
	private GameProgress mProgress;
	private bool mAuthenticating = false;
	private int mHighestPostedScore = 0;
	private int mHighestPostedDistance = 0;
	private int mHighestPostedJump=0;
	private int mHighestPostedSpeed=0;
	private String mAuthProgressMessage = "Sign in";
	private Dictionary<string, bool> mUnlockedAchievements = new Dictionary<string, bool>();
	private Dictionary<string, int> mPendingIncrements = new Dictionary<string, int>();
	private OnStateLoadedListener mAppStateListener = null;
	public int m_FromCloudTotalScore = -1;
	private string m_FromCloudProgressString="zz";
	
	/// <summary>
	/// Disk progress is loaded first, so a cloud load later merges into existing local state.
	/// </summary>
	private GameProgressManager() {
		mProgress = GameProgress.LoadFromDisk();
	}

	/// <summary>
	/// Must run before Instance is read, which returns null until then. A repeat call replaces the
	/// instance and reloads from disk.
	/// </summary>
	public static void CreateInstance()	{
		sInstance = new GameProgressManager();
	}
	public static bool IsGameCenter()
	{
		return false;
	}
	
	public static GameProgressManager Instance {
		get {
			return sInstance;
		}
	}

	// Returns the current level.
	public int Level {
		get { return mLevel; }
	}

	public void ReportAllProgress() {
		UnlockProgressBasedAchievements();
		PostToLeaderboard();
		SaveToCloud();
	}
	
	/// <summary>
	/// ReportAllProgress also calls SaveToCloud, whether or not Dirty was set, so a dirty game over
	/// can write to the cloud twice.
	/// </summary>
	public void GameOver() {
		SaveProgress();
		ReportAllProgress();
	}
	
	public GameProgress Progress {
		get { return mProgress; }
	}
	
	public void SaveProgress() {
		if (mProgress.Dirty) {
			mProgress.SaveToDisk();
			SaveToCloud();
		}
	}
	
	private void UnlockProgressBasedAchievements() {
		mProgress.UnlockAchievements();
	}

	public void ResetAchievement(string achId) {
		if (Authenticated) {
			Social.ReportProgress(achId, 0, (bool success) => {});
		}
	}

	// Unlocks an achievement on Google Play Games.
	// Returns true if this is the first time the achievement has been requested this session, false if
	// the achievement had already been unlocked (and the request didn't hit the server).
	public bool UnlockAchievement(string achId) {
		// The session cache is filled before the report result is known. A failed report is not
		// retried until the cache is rebuilt. Nothing is cached while signed out.
		if (Authenticated && !mUnlockedAchievements.ContainsKey(achId)) 
		{
			Social.ReportProgress(achId, 100, (bool success) => {});
			mUnlockedAchievements[achId] = true;		
			return true;
		}
		return false;
	}
	public void FlushAchievements() {
	}
	// Authenticates with Google Play Games.
	public void Authenticate() {
		// mAuthenticating stays true from here until the sign-in callback clears it, so repeated
		// calls in between are ignored.
		if (Authenticated || mAuthenticating) {
			if (Debug.isDebugBuild) {
				Debug.LogWarning("Ignoring repeated call to Authenticate().");
			}
			return;
		}

		// Enable debugging output (recommended)
		PlayGamesPlatform.DebugLogEnabled = Debug.isDebugBuild;
		
		// Activate the Play Games platform. This will make it the default
		// implementation of Social.Active
		PlayGamesPlatform.Activate();
		
		mAuthenticating = true;
		
		{
			// Sign in to Google Play Games
			Social.localUser.Authenticate((bool success) => {
				mAuthenticating = false;				
				if (success) {
					// if we signed in successfully, load data from cloud
					LoadFromCloud();
				} else {
					// no need to show error message (error messages are shown automatically
					// by plugin)
					if (Debug.isDebugBuild) {
						Debug.LogWarning("Failed to sign in with Google Play Games.");
					}
				}
			});
		}
	}
	
	public string GetFromCloudProgressString()
	{
		return m_FromCloudProgressString;
	}
	

	void ProcessCloudData(byte[] cloudData) 		// from cloud
	{
		GameProgress cloudProgress;
		if (cloudData == null) {
			if (Debug.isDebugBuild) {
				Debug.Log("No data saved to the cloud yet...");
			}
			cloudProgress = new GameProgress();
		}
		else {
			if (Debug.isDebugBuild) {
				Debug.Log("Decoding cloud data from bytes.");
			}
			cloudProgress = GameProgress.FromBytes(cloudData);
		}
		
		// Merge the state from the cloud with the current game state
		m_FromCloudTotalScore = cloudProgress.TotalScore;
		
		if (Debug.isDebugBuild) {
			Debug.Log("Merging with existing game progress.");
		}
		mProgress.MergeWith(cloudProgress);
	}
	
	void LoadFromCloud() 		// from cloud
	{
		if (Debug.isDebugBuild) {
			Debug.Log("Loading game progress from the cloud.");
		}
		
		((PlayGamesPlatform)Social.Active).LoadState(0, this);
		// callback: OnStateLoaded 
	}
		
	void SaveToCloud() 
	{
		if (Authenticated) 
		{
			if (Debug.isDebugBuild) {
				Debug.Log("Saving progress to the cloud...");
			}

			((PlayGamesPlatform)Social.Active).UpdateState(0, mProgress.ToBytes(), this);
      		// callback: OnStateSaved
		}
	}
	
		// Callback from GooglePlayGames.BasicApi.OnStateLoadedListener:
	public void OnStateLoaded(bool success, int slot, byte[] data) 
	{
		if (Debug.isDebugBuild) {
			Debug.Log("Cloud load callback, success=" + success);
		}

		if (success) 
			ProcessCloudData(data);
		else
		{				// no need to show error message (error messages are shown automatically by plugin)
			if (Debug.isDebugBuild) {
				Debug.LogWarning("Failed to load from cloud. Network problems?");
			}
		}
		
		mAuthenticating = false;
		// This runs after a failed load too, so local progress is still reported and saved.
		ReportAllProgress();	// which stores everything back to the cloud
	}

	/// <summary>
	/// A null side counts as empty progress. The merged bytes go back to the plugin, which retries
	/// the save with them.
	/// </summary>
	public byte[] OnStateConflict(int slot, byte[] local, byte[] server) 
	{
		if (Debug.isDebugBuild) {
			Debug.Log("Conflict callback called. Resolving conflict.");
		}

		GameProgress localProgress = local == null ? new GameProgress() : 
						GameProgress.FromBytes(local);
		GameProgress serverProgress = server == null ? new GameProgress() : 
						GameProgress.FromBytes(server);
		
		// Merge local and server into localProgress
		localProgress.MergeWith(serverProgress);
	
		// Return the resolved state so that the application can try to store it again.
		return localProgress.ToBytes();
	}

	public void OnStateSaved(bool success, int slot) {
		if (!success) {
			if (Debug.isDebugBuild) {
				Debug.LogWarning("Failed to save state to the cloud.");
			}
			
			// mark our progress as dirty so that we retry saving next time
			mProgress.Dirty = true;
		}
	}

		
	// Are authentication operations pending?
	public bool Authenticating {
		get { return mAuthenticating; }
	}
	
	public bool Authenticated {
		get { return UnityEngine.Social.Active.localUser.authenticated; }
	}

    public void SignOut()
    {
		if (Social.Active is PlayGamesPlatform) ((PlayGamesPlatform)Social.Active).SignOut();
		mAuthenticating = false;
	}

	public String AuthProgressMessage {
		get { return mAuthProgressMessage; }
	}

	// show leaderboard
	public void ShowLeaderboardUI() {
		if (Authenticated) {
			Social.ShowLeaderboardUI();
		}
	}
	
	// show achievements
	public void ShowAchievementsUI() {
		if (Authenticated) {
			Social.ShowAchievementsUI();
		}
	}
	public void PostToLeaderboard() {
		if (Debug.isDebugBuild) {
			Debug.Log("PostToLeaderboard try");
		}
		if (Authenticated) {
			if (Debug.isDebugBuild) {
				Debug.Log("Ok PostToLeaderboard");
			}

			int iParamVal = mProgress.TotalScore;
			// The mHighestPosted values live only for this session and start at 0. Each value
			// posts once after launch and again only when it grows, and the mark is raised before
			// the callback says whether the post succeeded.
			if (iParamVal > mHighestPostedScore)
			{
				if (Debug.isDebugBuild) {
					Debug.Log("Post score:"+iParamVal);
				}
				Social.ReportScore(iParamVal, "LEADERBOARD_SCORE_ID", (bool success) => {});
				mHighestPostedScore = iParamVal;
			}
			
			
			iParamVal = mProgress.TotalDistance;
			if (iParamVal > mHighestPostedDistance)
			{
				if (Debug.isDebugBuild) {
					Debug.Log("Post dist:"+iParamVal);
				}
				Social.ReportScore(iParamVal, "LEADERBOARD_DISTANCE_ID", (bool success) => {});
				mHighestPostedDistance = iParamVal;
			}

			iParamVal = mProgress.TotalJump;
			if (iParamVal > mHighestPostedJump)
			{
				if (Debug.isDebugBuild) {
					Debug.Log("Post jump:"+iParamVal);
				}
				Social.ReportScore(iParamVal, "LEADERBOARD_JUMP_ID", (bool success) => {});
				mHighestPostedJump = iParamVal;
			}
			iParamVal = mProgress.TotalSpeed_FixedPoint;
			if (iParamVal > mHighestPostedSpeed)
			{
				if (Debug.isDebugBuild) {
					Debug.Log("Post speed:"+iParamVal);
				}
				Social.ReportScore(iParamVal, "LEADERBOARD_SPEED_ID", (bool success) => {});
				mHighestPostedSpeed = iParamVal;
			}

		}
	}
}
