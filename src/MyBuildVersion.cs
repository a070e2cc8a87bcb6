/// <summary>
/// Collects build-wide constants: a byte key, key names for stored player data, a store link, a
/// version label, and two nested classes of leaderboard and achievement IDs. The nested classes are
/// GPG and GC, and they use matching member names.
/// </summary>
class MyBuildVersion
{
	public const byte	ScoreEncryptKey = 73;

	// GC & GPG player prefs render codes
	public const string	PlayerPrefsKey = "game-progress";
	/// <summary>
	/// Stored values are looked up by these exact strings, so renaming one leaves data saved under
	/// the old string unreachable.
	/// </summary>
	public const string	PlayerScoreKey = "score";
	public const string	PlayerDistanceKey = "distance";

	public const string	PlayerAccumulatedDistanceKmKey = "AccumlatedDistanceKm";
	public const string	PlayerJumpKey = "jump";
	public const string	PlayerSpeedKey = "speed";
	public const string	PlayerAchievementKey = "achievement";

	public const string	PlayerGyroKey = "gyro";
	public const string	PlayerAudioKey = "audio";

	public const string	PlayerAutoConnectKey = "auto-connect";


	// Other
	public const string	AppURL = "market://details?id=com.TalveLin.SpeedOfTime";

	/// <summary>
	/// Unlike the other members, this is a static field rather than a const, so code can change it
	/// at runtime.
	/// </summary>
	public static string	Str = "V1.1";

	////////////////////////////////////////////////
	
	public class GPG // G Play services ids
	{
		/// <summary>
		/// Each ID must match the one registered with the GPG service, or submissions to it will
		/// not find their target.
		/// </summary>
		public const string	LeaderboardId = "YOUR_GPG_LEADERBOARD_ID";
		public const string	LeaderboardDistanceId = "YOUR_GPG_LEADERBOARD_DISTANCE_ID";
		public const string	LeaderboardJumpId = "YOUR_GPG_LEADERBOARD_JUMP_ID";
		public const string	LeaderboardSpeedId = "YOUR_GPG_LEADERBOARD_SPEED_ID";

		public const string	IdScored25 = "YOUR_GPG_ACHIEVEMENT_SCORED_25_ID";
		public const string	IdScored50 = "YOUR_GPG_ACHIEVEMENT_SCORED_50_ID";
		public const string	IdScored100 = "YOUR_GPG_ACHIEVEMENT_SCORED_100_ID";
		public const string	IdScored200 = "YOUR_GPG_ACHIEVEMENT_SCORED_200_ID";
		public const string	IdScored500 = "YOUR_GPG_ACHIEVEMENT_SCORED_500_ID";
		public const string	IdJumpExpert = "YOUR_GPG_ACHIEVEMENT_JUMP_EXPERT_ID";
		public const string	IdSpeedDemon = "YOUR_GPG_ACHIEVEMENT_SPEED_DEMON_ID";
		public const string	IdLongDistanceRunner = "YOUR_GPG_ACHIEVEMENT_LONG_DISTANCE_RUNNER_ID";
		public const string	IdGroundMaster = "YOUR_GPG_ACHIEVEMENT_GROUND_MASTER_ID";
	};

	/// <summary>
	/// Declares the same thirteen member names as GPG with different values; keep the two lists in
	/// step when adding an ID.
	/// </summary>
	public class GC // Game center ids
	{
		public const string	LeaderboardId = "SpeedOfTime_leaderboard01";
		public const string	LeaderboardDistanceId = "SpeedOfTime_DistanceLeaderboard";
		public const string	LeaderboardJumpId = "SpeedOfTime_JumpLeaderboard";
		public const string	LeaderboardSpeedId = "SpeedOfTime_SpeedLeaderboard";

		public const string	IdScored25 = "Scored_25";
		public const string	IdScored50 = "Scored_50";
		public const string	IdScored100 = "Scored_100";
		public const string	IdScored200 = "Scored_200";
		public const string	IdScored500 = "Scored_500";
		public const string	IdJumpExpert = "Jump_Expert";
		public const string	IdSpeedDemon = "Speed_Demon";
		public const string	IdLongDistanceRunner = "Long_Distance_Runner";
		public const string	IdGroundMaster = "Ground_Master";
	};
};
