/*
 * Wraps one AudioSource so callers can play a clip at a world position with a given volume and
 * pitch. Awake registers the component with AudioSrcManager, and OnDestroy removes it again. If
 * that registration is refused, the instance is only flagged and caches nothing. Play does nothing
 * and returns false while the static mute flag is set.
 */
using UnityEngine;

[AddComponentMenu("Scripts/System/AudioSrc")]
public class AudioSrc : MonoBehaviour
{
    /// <summary>
    /// While true, every Play call on any instance returns false without touching its AudioSource.
    /// Stop and the Update methods still act.
    /// </summary>
    public static bool ms_MuteAll = false;


    protected AudioSource       m_AudioSource = null;
    protected bool              m_bIgnoredAwake = false;	// Awake mess up with static const,
                                                            // Can happen if an AudioSrc is overlayed on an existing object
    protected Transform         m_T = null;
    public AudioSource audioSource
    {
        get
        {
            return m_AudioSource;
        }
    }

	void Awake() {
        // When the manager refuses this instance, its fields stay null and it is flagged so
        // OnDestroy does not remove it from the manager.
        if ( !AudioSrcManager.Add( this ) )
		{
			m_bIgnoredAwake = true;
			return;
		}

        m_AudioSource = audio;
       
        m_T = transform;

		// The transform starts at the origin with identity rotation and unit scale, and Play later
		// moves it through UpdatePos.
		m_T.position = Vector3.zero;
		m_T.rotation = Quaternion.identity;
		m_T.localScale = Vector3.one;

        
    }
	
	void OnDestroy()
	{
		if ( m_bIgnoredAwake )
		{
			return;
		}


        AudioSrcManager.Remove( this );

        m_T = null;
        m_AudioSource = null;
	}

	public bool	Stop()
	{
		m_AudioSource.Stop();
		return true;
	}

    public bool Play( AudioClip clip, Vector3 pos, float vol )
	{
        return Play( clip, pos, vol, 1f );
	}

	/// <summary>
	/// Volume, position, clip and pitch are all applied before Play, so the new clip starts with
	/// them.
	/// </summary>
	public bool Play( AudioClip clip, Vector3 pos, float vol, float pitch ) 
	{
		if ( ms_MuteAll )
		{
			return false;
		}

		AudioSource a = m_AudioSource;
		
		a.volume = vol;
		
		UpdatePos(pos);
		a.clip = clip;
		a.pitch = pitch;
		a.Play();

		return true;
    }

    public void UpdatePos( Vector3 pos )
    {
        // Sets the position of the AudioSource's transform, which moves its whole GameObject.
        m_AudioSource.transform.position = pos;
    }

    public void UpdatePitch(float pitch)
    {
        m_AudioSource.pitch = pitch;
    }

    public void UpdateVolume(float vol)
    {
        m_AudioSource.volume = vol;
    }      
}
