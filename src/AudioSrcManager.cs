/*
 * Keeps a static pool of AudioSrc voices and one MusicSrc slot, filled through Add and emptied
 * through Remove. The single live manager plays clips on the first idle voice, or drives a voice
 * by its index. Start copies the first registered voice until the pool holds m_NbVoice voices,
 * then closes registration. When the live instance is destroyed, OnDestroy clears the pool and
 * reopens registration. The music methods forward to whatever MusicSrc holds the slot.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Scripts/System/AudioSrcManager")]
public class AudioSrcManager : MonoBehaviour
{
    /// <summary>
    /// Voices in registration order. The voice indices taken by PlayOnVoice and the other per-voice
    /// methods are positions in this list, so Remove shifts every later voice down by one.
    /// </summary>
    private static List<AudioSrc> ms_AudioSrc = new List<AudioSrc>(8);

    /// <summary>
    /// Held apart from ms_AudioSrc, so the music source is never picked by Play, counted toward
    /// m_NbVoice or muted by MuteAllVoices.
    /// </summary>
    protected static MusicSrc ms_MusicSrc = null;
    /// <summary>
    /// Set at the end of Start and cleared only by the live instance's OnDestroy.
    /// </summary>
    private static bool ms_bIgnoreNewAudioSrc = false;

    /// <summary>
    /// Points to the first manager to run Awake; Awake cancels any later manager.
    /// </summary>
    public static AudioSrcManager instance { get; protected set; }

    public bool m_DebugMuteMusic = false;
    /// <summary>
    /// Target pool size that Start fills by copying voice 0.
    /// </summary>
    public int m_NbVoice;

    /// <summary>
    /// Lets ResumeMusic restart only music that PauseMusic paused.
    /// </summary>
    private bool m_bMusicPaused = false;

    public MusicSrc GetMusicSrc()
    {
        return ms_MusicSrc;
    }

    /// <summary>
    /// Returns false when the source is refused. Once registration is closed, a plain AudioSrc is
    /// always refused, and a MusicSrc is refused unless the music slot is null. While registration
    /// is open, a new MusicSrc replaces the held one. List.Add does no duplicate check, so adding
    /// the same voice twice creates two indices.
    /// </summary>
    public static bool Add(AudioSrc s)
    {
        if( ms_bIgnoreNewAudioSrc && !( s is MusicSrc && null == ms_MusicSrc ) )
            return false;

        MusicSrc musicSrc = s as MusicSrc;
        if( null != musicSrc )
        {
            ms_MusicSrc = musicSrc;
        }
        else
        {
            ms_AudioSrc.Add( s );
        }

        return true;
    }

    /// <summary>
    /// Works for either kind of source, because List.Remove does nothing when the item is absent.
    /// </summary>
    public static void Remove( AudioSrc s )
    {
        ms_AudioSrc.Remove( s );
        if( s == ms_MusicSrc )
            ms_MusicSrc = null;
    }

    void Awake()
    {
        // A second manager is cancelled, so the static pool stays owned by the first.
        if( null != instance )
        {
            Helpers.CancelAwake( this );
            return;
        }
        // Keeps the manager, and the voice copies parented to it in Start, alive across scene
        // loads.
        DontDestroyOnLoad( gameObject );

        instance = this;

        // Reset Transform values 
        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;
        transform.localScale = Vector3.one;
    }

    void OnDestroy()
    {
        // A cancelled duplicate being destroyed must not wipe the shared pool of the live manager.
        if( this != instance )
            return;

        ms_AudioSrc.Clear();
        ms_MusicSrc = null;
        instance = null;
        ms_bIgnoreNewAudioSrc = false;
    }

    public void Start()
    {
        // An empty pool has nothing to copy. For example, with m_NbVoice 8 and 3 registered
        // voices, 5 copies are made, named after voice 0 with suffixes _1 to _5.
        if( ms_AudioSrc.Count < m_NbVoice && ms_AudioSrc.Count > 0 )
        {
            // Make copies to fill
            int nbMissingVoice = m_NbVoice - ms_AudioSrc.Count;

            for( int i = 0; i < nbMissingVoice; ++i )
            {
                // Each copy duplicates voice 0's whole GameObject, with its settings.
                GameObject newGo = Instantiate( ms_AudioSrc[ 0 ].gameObject ) as GameObject;
                newGo.transform.parent = transform;
                newGo.name = ms_AudioSrc[ 0 ].name + "_" + ( i + 1 );
            }
        }
        // Closed only after the copies are made, so copies that register through Add while
        // Instantiate runs are still accepted. Later Add calls are refused until OnDestroy reopens
        // the list, except a MusicSrc while the music slot is empty (its source was destroyed).
        ms_bIgnoreNewAudioSrc = true;
    }

    public void MuteAllVoices( bool b )
    {
        // Stores the flag on AudioSrc, then applies it to every pooled voice; the music source is
        // left unchanged.
        AudioSrc.ms_MuteAll = b;
        for( int i = 0; i < ms_AudioSrc.Count; ++i )
        {
            ms_AudioSrc[ i ].audioSource.mute = b;
        }
    }

    /**
     * @return the index of a inactive AudioSrc
     */
    int SearchAudioSourceIndex()
    {
        // Returns the first voice that is not playing, so lower indices are reused first.
        for( int i = 0; i < ms_AudioSrc.Count; ++i )
        {
            if( !ms_AudioSrc[ i ].audioSource.isPlaying )
                return i;
        }

        return -1; // no more voice :(
    }

    AudioSrc SearchAudioSource()
    {
        int index = SearchAudioSourceIndex();
        if( index < 0 )
            return null;

        return ms_AudioSrc[ index ];
    }

    /// <summary>
    /// Plays at normal pitch, 1.0.
    /// </summary>
    public bool Play( AudioClip clip, Vector3 pos, float vol )
    {
        return Play( clip, pos, vol, 1.0f );
    }

    /// <summary>
    /// Returns false when every voice is busy; no playing voice is interrupted.
    /// </summary>
    public bool Play( AudioClip clip, Vector3 pos, float vol, float pitch )
    {
        AudioSrc audioSrc = SearchAudioSource();

        if( audioSrc == null )
            return false;

        return audioSrc.Play( clip, pos, vol, pitch );
    }

    public bool PlayOnVoice( int voiceIndex, AudioClip clip, Vector3 pos, float vol, float pitch )
    {
        // An index at or past the pool size makes the call do nothing and return false.
        if( voiceIndex >= ms_AudioSrc.Count )
            return false;

        AudioSrc audioSrc = ms_AudioSrc[ voiceIndex ];

        if( audioSrc == null )
            return false;

        return audioSrc.Play( clip, pos, vol, pitch );
    }

    public void EnableVoiceLoop( int voiceIndex, bool bLoop )
    {
        if( voiceIndex >= ms_AudioSrc.Count )
            return;

        AudioSrc audioSrc = ms_AudioSrc[ voiceIndex ];

        if( audioSrc == null )
            return;

        audioSrc.audio.loop = bLoop;
    }

    public bool IsVoicePlaying( int voiceIndex )
    {
        if( voiceIndex >= ms_AudioSrc.Count )
            return false;

        AudioSrc audioSrc = ms_AudioSrc[ voiceIndex ];

        if( audioSrc == null )
            return false;

        return audioSrc.audioSource.isPlaying;
    }

    public bool IsVoicePlaying( int voiceIndex, AudioClip clip )
    {
        if( voiceIndex >= ms_AudioSrc.Count )
            return false;

        AudioSrc audioSrc = ms_AudioSrc[ voiceIndex ];

        if( audioSrc == null )
            return false;

        return audioSrc.audioSource.isPlaying && audioSrc.audioSource.clip == clip;
    }

    public void StopVoice( int voiceIndex )
    {
        if( voiceIndex >= ms_AudioSrc.Count )
            return;

        AudioSrc audioSrc = ms_AudioSrc[ voiceIndex ];

        if( audioSrc == null )
            return;

        audioSrc.Stop();
    }

    public void UpdateVoicePos( int voiceIndex, Vector3 pos )
    {
        if( voiceIndex >= ms_AudioSrc.Count )
            return;

        AudioSrc audioSrc = ms_AudioSrc[ voiceIndex ];

        if( audioSrc == null )
            return;

        audioSrc.UpdatePos( pos );
    }

    public void UpdateVoicePitch( int voiceIndex, float pitch )
    {
        if( voiceIndex >= ms_AudioSrc.Count )
            return;

        AudioSrc audioSrc = ms_AudioSrc[ voiceIndex ];

        if( audioSrc == null )
            return;

        audioSrc.audio.pitch = pitch;
    }

    public void UpdateVoiceVolume( int voiceIndex, float vol )
    {
        if( voiceIndex >= ms_AudioSrc.Count )
            return;

        AudioSrc audioSrc = ms_AudioSrc[ voiceIndex ];

        if( audioSrc == null )
            return;

        audioSrc.audio.volume = vol;
    }

    /// <summary>
    /// Returns 1.0 when the index has no voice.
    /// </summary>
    public float GetVoiceDoppler( int voiceIndex )
    {
        if( voiceIndex >= ms_AudioSrc.Count )
            return 1.0f;

        AudioSrc audioSrc = ms_AudioSrc[ voiceIndex ];

        if( audioSrc == null )
            return 1.0f;

        return audioSrc.audio.dopplerLevel;
    }

    public void UpdateVoiceDoppler( int voiceIndex, float dop )
    {
        if( voiceIndex >= ms_AudioSrc.Count )
            return;

        AudioSrc audioSrc = ms_AudioSrc[ voiceIndex ];

        if( audioSrc == null )
            return;

        audioSrc.audio.dopplerLevel = dop;
    }

    /// <summary>
    /// Negating the pitch flips the playback direction, so calling this twice restores it. Playback
    /// restarts from the clip's midpoint; for example, a 4 s clip restarts at 2 s.
    /// </summary>
    public void ReverseVoice( int voiceIndex )
    {
        if( voiceIndex >= ms_AudioSrc.Count )
            return;

        AudioSrc audioSrc = ms_AudioSrc[ voiceIndex ];

        if( audioSrc == null )
            return;

        audioSrc.audio.pitch = -audioSrc.audio.pitch;
        audioSrc.audioSource.time = audioSrc.audioSource.clip.length / 2.0f;
        audioSrc.audioSource.Play();
    }

    public void PauseMusic()
    {
        // Repeated calls do nothing until ResumeMusic clears the flag.
        if( !m_bMusicPaused && null != ms_MusicSrc.audio )
        {
            ms_MusicSrc.audio.Pause();
            m_bMusicPaused = true;
        }
    }

    public void ResumeMusic()
    {
        if( m_bMusicPaused && null != ms_MusicSrc.audio )
            ms_MusicSrc.audio.Play();
        // The flag is cleared even when the audio check skipped Play.
        m_bMusicPaused = false;
    }

    /// <summary>
    /// Each music method reads ms_MusicSrc directly, so a MusicSrc must already hold the slot.
    /// </summary>
    public bool StopMusic()
    {
        return ms_MusicSrc.Stop();
    }

    public bool PlayMusic( AudioClip clip )
    {
        return ms_MusicSrc.Play( clip );
    }

    public bool IsPlayingMusic()
    {
        return ms_MusicSrc.audioSource.isPlaying;
    }

    public void SetMusicVolume( float vol )
    {
        ms_MusicSrc.audioSource.volume = vol;
    }
}
