// Stand-in for the game-services plug-in's platform (sign-in and cloud-save stand-in, plain, own code):
// sign-in always succeeds at once; the cloud is an in-memory store that lasts as long as the process.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		public static bool DebugLogEnabled;

		static PlayGamesPlatform s_Instance;
		static readonly Dictionary<int, byte[]> s_States = new Dictionary<int, byte[]>();
		static readonly Dictionary<string, double> s_Progress = new Dictionary<string, double>();
		static readonly Dictionary<string, long> s_Scores = new Dictionary<string, long>();

		readonly LocalUser m_User = new LocalUser();

		class LocalUser : ILocalUser
		{
			public bool signedIn;
			public bool authenticated { get { return signedIn; } }

			/// <summary>
			/// Authenticate reports success at once with no sign-in flow, unlike the real plug-in,
			/// which signs in through the game service and can fail.
			/// </summary>
			public void Authenticate(Action<bool> callback)
			{
				signedIn = true;
				callback(true);
			}
		}

		public static void Activate()
		{
			if (s_Instance == null)
			{
				s_Instance = new PlayGamesPlatform();
			}
			Social.Active = s_Instance;
		}

		public ILocalUser localUser { get { return m_User; } }

		public void SignOut()
		{
			m_User.signedIn = false;
		}

		public void LoadState(int slot, OnStateLoadedListener listener)
		{
			byte[] data;
			s_States.TryGetValue(slot, out data);
			listener.OnStateLoaded(true, slot, data);
		}

		public void UpdateState(int slot, byte[] data, OnStateLoadedListener listener)
		{
			s_States[slot] = data;
			listener.OnStateSaved(true, slot);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			s_Progress[achievementID] = progress;
			Debug.Log("Game services: achievement " + achievementID + " progress " + progress);
			callback(true);
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			s_Scores[board] = score;
			Debug.Log("Game services: score " + score + " posted to " + board);
			callback(true);
		}

		public void ShowLeaderboardUI()
		{
			Debug.Log("Game services: leaderboard UI shown");
		}

		public void ShowAchievementsUI()
		{
			Debug.Log("Game services: achievements UI shown");
		}
	}
}
