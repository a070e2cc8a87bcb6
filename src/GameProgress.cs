/*
 * Holds a player's totals and per-achievement counters and persists them through PlayerPrefs. Each
 * score and the achievement bitmask go under their own key, with a companion check value from
 * EncrypteValue. Loading accepts a stored value only when its check matches; otherwise the field
 * keeps its current value. LoadFromDisk fills a fresh object from those keys, SaveToDisk writes
 * them and clears Dirty, MergeWith keeps larger values, and UnlockAchievements clears counters
 * once the manager reports success.
 */
using UnityEngine;
using System;

public class GameProgress
{
	/// <summary>
	/// nbScores must stay last; the save and load loops stop before it.
	/// </summary>
	public enum EScore
	{
		score = 0,
		distance = 1,
		jump = 2,
		speed = 3,
		AccKm = 4,
		nbScores = 5
	};
    private bool mDirty           = false;
    private int m_TotalScore = 0;
    private int m_TotalDistance = 0;
    private int m_AccumulatedPlayedDistanceKm = 0;
    private int m_TotalJump = 0;
    private int m_TotalSpeed_FixedPoint = 0;
	/// <summary>
	/// Public scale for the fixed-point speed total; this class never applies it itself.
	/// </summary>
	public const int mc_SpeedFixedPointScale = 10;
    /// <summary>
    /// One counter per Achievement value, nine entries; any non-zero counter is sent by
    /// UnlockAchievements and saved as a set bit.
    /// </summary>
    private int[] m_Achievements = new int[(int)GameProgress.Achievement.Count];
    #region PropertyMethods
    public bool Dirty
    {
        get { return mDirty; }
        set { mDirty = value; }
    }
    public int TotalScore
    {
        get { return m_TotalScore; }
        set { m_TotalScore = value; mDirty = true; }
    }
    public int TotalDistance
    {
        get { return m_TotalDistance; }
        set { m_TotalDistance = value; mDirty = true; }
    }
	/// <summary>
	/// Unlike the other totals, this setter leaves Dirty unchanged.
	/// </summary>
	public int AccumulatedPlayedDistanceKm
    {
        get { return m_AccumulatedPlayedDistanceKm; }
        set { m_AccumulatedPlayedDistanceKm = value; }
    }
    /// <summary>
    /// Adds the run's distance divided by 1000 and rounded, so 1499 adds 1 and 1600 adds 2; each
    /// run is rounded on its own.
    /// </summary>
    public void AddAccumulatedPlayedDistance(Ball.Stats st)
    {
		m_AccumulatedPlayedDistanceKm += Mathf.RoundToInt(st.m_TotDistance / 1000f);
    }
	public int TotalJump
    {
        get { return m_TotalJump; }
        set { m_TotalJump = value; mDirty = true; }
    }
    public int TotalSpeed_FixedPoint
    {
        get { return m_TotalSpeed_FixedPoint; }
        set { m_TotalSpeed_FixedPoint = value; mDirty = true; }
    }
    #endregion PropertyMethods
    public void AddAchievement(Achievement e)
    {
        m_Achievements[(int)e]++;
        mDirty = true;
    }
	/// <summary>
	/// Picks one of two ID sets by GameProgressManager.IsGameCenter(). Count or any unlisted value
	/// falls through to null, which UnlockAchievements skips.
	/// </summary>
	private static string GetStrId(Achievement e)
	{
		if( GameProgressManager.IsGameCenter() )
		{
			switch(e)
			{
			case GameProgress.Achievement.Score25: return "Scored_25" ;
			case GameProgress.Achievement.Score50: return "Scored_50" ;
			case GameProgress.Achievement.Score100: return "Scored_100" ;
			case GameProgress.Achievement.Score200: return "Scored_200" ;
			case GameProgress.Achievement.Score500: return "Scored_500" ;
			case GameProgress.Achievement.JumpExpert: return "Jump_Expert" ;
			case GameProgress.Achievement.SpeedDemon: return "Speed_Demon";
			case GameProgress.Achievement.LongDistanceRunner: return "Long_Distance_Runner";
			case GameProgress.Achievement.GroundMaster: return "Ground_Master";
			}
		}
		else
		{
			switch(e)
			{
			case GameProgress.Achievement.Score25: return "PLAY_GAMES_ACHIEVEMENT_ID_SCORE_25";
			case GameProgress.Achievement.Score50: return "PLAY_GAMES_ACHIEVEMENT_ID_SCORE_50";
			case GameProgress.Achievement.Score100: return "PLAY_GAMES_ACHIEVEMENT_ID_SCORE_100";
			case GameProgress.Achievement.Score200: return "PLAY_GAMES_ACHIEVEMENT_ID_SCORE_200";
			case GameProgress.Achievement.Score500: return "PLAY_GAMES_ACHIEVEMENT_ID_SCORE_500";
			case GameProgress.Achievement.JumpExpert: return "PLAY_GAMES_ACHIEVEMENT_ID_JUMP_EXPERT";
			case GameProgress.Achievement.SpeedDemon: return "PLAY_GAMES_ACHIEVEMENT_ID_SPEED_DEMON";
			case GameProgress.Achievement.LongDistanceRunner: return "PLAY_GAMES_ACHIEVEMENT_ID_LONG_DISTANCE_RUNNER";
			case GameProgress.Achievement.GroundMaster: return "PLAY_GAMES_ACHIEVEMENT_ID_GROUND_MASTER";
			}
		}
		return null;
	}
    /// <summary>
    /// Each counter is preceded by a space, e.g. " 1 0 0 0 0 0 0 0 0".
    /// </summary>
    public string Build_Debug()
    {
        string s = string.Empty;
        for (int i = 0; i < m_Achievements.Length; i++)
        {
            s = s + " " + m_Achievements[i];
        }
        return s;
    }
    /// <summary>
    /// A counter is zeroed only when UnlockAchievement reports success, so failed unlocks are
    /// retried on the next call. Dirty is not set here.
    /// </summary>
    public void UnlockAchievements()
    {
        for (int i = 0; i < m_Achievements.Length; i++)
        {
            if (m_Achievements[i] > 0)
            {
                string strId = GetStrId((GameProgress.Achievement)i);
                if( null != strId )
                {
				  if (GameProgressManager.Instance.UnlockAchievement(strId))
                      m_Achievements[i] = 0;
                }
            }
        }
    }
    private void ResetAchievements_Debug()
    {
        mDirty = true;
        for(int i = 0; i < m_Achievements.Length; i++)
        {
            m_Achievements[i] = 0;
        }
    }
    #region PlayerPreference

    /// <summary>
    /// Packs every non-zero counter into one bit per achievement index; for example, pending
    /// Score25 and JumpExpert set bits 0 and 5, giving 33. The i &amp; 31 keeps the shift within
    /// 0..31.
    /// </summary>
    private void SaveLocalAchievement()
    {
        int achievementBits = 0;
        for (int i = 0; i < m_Achievements.Length; i++)
        {
            if (m_Achievements[i] > 0)
            {
                achievementBits |= (1 << (i & (32-1)));

            }
        }
        int ck = EncrypteValue(achievementBits);
        PlayerPrefs.SetInt("achievement", achievementBits);
        PlayerPrefs.SetInt("achievementCheck", ck);
    }
    /// <summary>
    /// A matching check turns each set bit into a counter of 1, so counts above 1 are not kept. On
    /// a mismatch the counters are left untouched.
    /// </summary>
    private void LoadLocalAchievement()
    {
        int achievementBits = PlayerPrefs.GetInt("achievement");
        int ck = PlayerPrefs.GetInt("achievementCheck");
        if (ck == EncrypteValue(achievementBits))
        {

            for (int i = 0; i < m_Achievements.Length; i++)
            {
                if ((achievementBits & (1 << i)) != 0)
                {
                    m_Achievements[i] = 1;
                }
                else
                {
                    m_Achievements[i] = 0;
                }
            }
        }

    }
    /// <summary>
    /// Converts the int to float and adds 7. It then packs the float's four bytes, each XORed with
    /// a fixed byte, into an int with the first byte highest.
    /// </summary>
    private int EncrypteValue(int iScore)
    {
        float n = (float)iScore;
        n = n + 7.0f;
        byte[] value = System.BitConverter.GetBytes((float)n);
        int coded = 0;
        for ( int v = 0; v < 4; v++)
        {
            coded = (coded << 8) + (value[v] ^ 0x49);
        }
        return coded;
    }
    /// <summary>
    /// Returns null for nbScores or any unlisted value, which makes WriteAScore and LoadAScore do
    /// nothing.
    /// </summary>
    static private string GetScoreKey(EScore i)
	{
		string key = null;
		switch(i)
		{
		case EScore.score:
			key = "score";
			break;
		case EScore.distance:
			key = "distance";
			break;
		case EScore.jump:
			key = "jump";
			break;
		case EScore.speed:
			key = "speed";
			break;
		case EScore.AccKm:
			key = "AccumlatedDistanceKm";
			break;
		default:
			break;
		}
		return key;
	}
	/// <summary>
	/// Writes the value under its key and the check under key plus "Check", e.g. jump and
	/// jumpCheck.
	/// </summary>
	public void WriteAScore( EScore i)
	{
		string key = GetScoreKey(i);
		if( null == key )
			return;
		int value = 0;
		switch(i)
		{
		case EScore.score:
			value = TotalScore;
			break;
		case EScore.distance:
			value = TotalDistance;
			break;
		case EScore.jump:
			value = TotalJump;
			break;
		case EScore.speed:
			value = TotalSpeed_FixedPoint;
			break;
		case EScore.AccKm:
			value = AccumulatedPlayedDistanceKm;
			break;
		default:
			break;
		}
		
        int ck = EncrypteValue(value);
        PlayerPrefs.SetInt(key, value);
        PlayerPrefs.SetInt(key+"Check", ck);
	}
	private void LoadAScore(EScore i)
	{
		string key = GetScoreKey(i);
		if( null == key )
			return;
        // PlayerPrefs.GetInt returns 0 for a missing key; the value is used only if the stored
        // check matches it.
        int score = PlayerPrefs.GetInt(key);
        int ck = PlayerPrefs.GetInt(key+"Check");
        if (ck == EncrypteValue(score))
        {
			// Assigning through the properties marks Dirty for every score but the accumulated
			// kilometres, so a loaded object may already be dirty.
			switch(i)
			{
			case EScore.score:
				TotalScore = score;
				break;
			case EScore.distance:
				TotalDistance = score;
				break;
			case EScore.jump:
				TotalJump = score;
				break;
			case EScore.speed:
				TotalSpeed_FixedPoint = score;
				break;
			case EScore.AccKm:
				AccumulatedPlayedDistanceKm = score;
				break;
			default:
				break;

			}
		}
	}
    private void SaveLocalScores()
    {
        for (EScore i = EScore.score; i < EScore.nbScores; i++ )
		{
			WriteAScore(i);
		}
    }
    private void LoadLocalScores()
    {
        for (EScore i = EScore.score; i < EScore.nbScores; i++ )
		{
			LoadAScore(i);
		}
    }
    #endregion PlayerPreference
    #region StringSerialization
    /// <summary>
    /// An empty or whitespace string gives a new object. Either way, the per-key scores and
    /// achievements are then loaded into it.
    /// </summary>
    public static GameProgress LoadFromDisk()
    {
        GameProgress gp;
        string strGP = PlayerPrefs.GetString("game-progress", string.Empty);
        if (strGP == null || strGP.Trim().Length == 0)
            gp = new GameProgress();
        else
            gp = FromString(strGP);
        gp.LoadLocalScores();
        gp.LoadLocalAchievement();
        return gp;
    }


    public static GameProgress FromBytes(byte[] b)
    {
        return FromString(System.Text.Encoding.Default.GetString(b));
    }

    /// <summary>
    /// Writes the ToString text, every score and the achievement bitmask, flushes with
    /// PlayerPrefs.Save, then clears Dirty.
    /// </summary>
    public void SaveToDisk()
    {
        PlayerPrefs.SetString("game-progress", this.ToString());
        SaveLocalScores();
        SaveLocalAchievement();
        PlayerPrefs.Save();
        mDirty = false;
    }

    /// <summary>
    /// Keeps the larger of each total and each achievement counter, and leaves the accumulated
    /// kilometres as they are. Totals raised through the setters mark Dirty; counters copied into
    /// the array do not.
    /// </summary>
    public void MergeWith(GameProgress other)
    {
        if (other.TotalScore > TotalScore)
            TotalScore = other.TotalScore;

        if (other.TotalDistance > TotalDistance)
            TotalDistance = other.TotalDistance;

        if (other.TotalJump > TotalJump)
            TotalJump = other.TotalJump;

        if (other.TotalSpeed_FixedPoint > TotalSpeed_FixedPoint)
            TotalSpeed_FixedPoint = other.TotalSpeed_FixedPoint;

        for (int i = 0; i < m_Achievements.Length; i++)
        {
            if (other.m_Achievements[i] > m_Achievements[i])
                m_Achievements[i] = other.m_Achievements[i];
        }
    }

    public override string ToString()
    {
        return "GPv2:";
    }

    public byte[] ToBytes()
    {
        return System.Text.Encoding.Default.GetBytes(this.ToString());
    }

    /// <summary>
    /// Returns a fresh zeroed object whatever s holds; LoadFromDisk fills it from the per-key
    /// entries afterwards.
    /// </summary>
    public static GameProgress FromString(string s)
    {
        return new GameProgress();
    }
    /// <summary>
    /// Count must stay last because it sizes m_Achievements. The enum order also fixes each
    /// achievement's bit in the saved mask, so reordering remaps saved achievements.
    /// </summary>
    public enum Achievement
    {
        Score25,
        Score50,
        Score100,
        Score200,
        Score500,
        JumpExpert,
        SpeedDemon,
        LongDistanceRunner,
        GroundMaster,
        Count
    }
    #endregion StringSerialization
}
