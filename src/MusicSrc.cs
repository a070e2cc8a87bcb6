/*
 * Plays music through the AudioSource inherited from AudioSrc; the clip overload also resets pitch
 * to 1 and sets priority 0 before playing. Pitch can be read or changed while playing.
 */
using UnityEngine;

/// <summary>
/// Specific behavior when launching the music
/// </summary>
[AddComponentMenu("Scripts/System/MusicSrc")]
public class MusicSrc : AudioSrc {
    public bool Play() {
        m_AudioSource.Play();
        return true;
    }
    public bool Play(AudioClip clip) {
        AudioSource src = m_AudioSource;
        src.clip = clip;
        src.pitch = 1.0f;
        src.priority = 0;   // 0 = most important
        src.Play();
        return true;
    }
    public float GetPitch() {
        return m_AudioSource.pitch;
    }
    public void SetPitch(float pitch) {
        m_AudioSource.pitch = pitch;
    }
}
