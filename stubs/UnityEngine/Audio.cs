// Stand-in for the engine's audio (plain, own code): AudioClip, a blank placeholder with a name and a
// length, and AudioSource, which keeps its settings and a play position that follows game time.
using System;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; private set; }

		/// <summary>
		/// Host: a blank clip of that name lasting length seconds.
		/// </summary>
		public AudioClip(string name, float length)
		{
			this.name = name;
			this.length = length;
		}
	}

	/// <summary>
	/// No sound. Play (re)starts the clip at Time.time from the position last given to time, or from
	/// where Pause left it, else from 0. The position moves by pitch per second of game time; without
	/// loop the clip ends at its end (or at 0 with a negative pitch), with loop it wraps.
	/// </summary>
	public class AudioSource : Behaviour
	{
		AudioClip m_Clip;
		float m_Pitch = 1f;
		bool m_Playing;
		float m_Seek;
		float m_BasePos;
		float m_BaseTime;

		public float volume = 1f;
		public bool mute;
		public bool loop;
		public int priority = 128;
		public float dopplerLevel = 1f;

		public AudioClip clip
		{
			get { return m_Clip; }
			set
			{
				m_Clip = value;
				Stop();
			}
		}

		public float pitch
		{
			get { return m_Pitch; }
			set
			{
				if (isPlaying)
				{
					m_BasePos = Position();
					m_BaseTime = Time.time;
				}
				m_Pitch = value;
			}
		}

		public float time
		{
			get { return isPlaying ? Position() : m_Seek; }
			set
			{
				m_Seek = value;
				m_BasePos = value;
				m_BaseTime = Time.time;
			}
		}

		/// <summary>
		/// Ends the clip once its position passed the end (or 0 with a negative pitch) without loop.
		/// </summary>
		public bool isPlaying
		{
			get
			{
				if (m_Playing && !loop)
				{
					float p = RawPosition();
					if (p >= m_Clip.length || p < 0f || (p == 0f && m_Pitch < 0f))
					{
						Stop();
					}
				}
				return m_Playing;
			}
		}

		public void Play()
		{
			m_Playing = m_Clip != null;
			m_BasePos = m_Seek;
			m_BaseTime = Time.time;
			m_Seek = 0f;
		}

		public void Pause()
		{
			if (isPlaying)
			{
				m_Seek = Position();
				m_Playing = false;
			}
		}

		public void Stop()
		{
			m_Playing = false;
			m_Seek = 0f;
		}

		float RawPosition()
		{
			return m_BasePos + (Time.time - m_BaseTime) * m_Pitch;
		}

		float Position()
		{
			float p = RawPosition();
			float len = m_Clip.length;
			if (loop && len > 0f)
			{
				p %= len;
				return p < 0f ? p + len : p;
			}
			return Math.Max(0f, Math.Min(len, p));
		}
	}
}
