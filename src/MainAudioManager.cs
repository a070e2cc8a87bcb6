/*
 * Plays music and sound effects on numbered voices of AudioSrcManager. Voice 0 carries short
 * effects and the brake sound. Voices 1 and 2 carry the looping motor layers, with voice 2
 * switching to wind while airborne. Voice 3 carries a looping warning. Start records the music
 * volume and the voice-1 doppler as baselines. Update then recomputes music volume and pitch every
 * frame. The motor voices start silent in StartPlayMotor and only get volume from UpdatePlayMotor.
 */
using UnityEngine;


public class MainAudioManager : AudioSrcManager
{
	private const float	mc_WindVolume = 0.4f;

	// Musics
	public AudioClip		m_GameMusic;

	// Static Sfxs
	public AudioClip		m_Beep0Sfx;
	public AudioClip		m_Beep1Sfx;
	public AudioClip		m_BeepIncTimeSfx;
	public float			m_BeepIncTimeFreq = 1.0f;

	public AudioClip		m_EnterRingSfx;
	public AudioClip		m_MotorSfx;
	public AudioClip		m_BrakeSfx;

	public AudioClip		m_IntroSfx;

	public AudioClip		m_WarningSfx;

	public AudioClip		m_ImpactSfx;

	public AudioClip		m_HeartSfx;

	public AudioClip		m_WindSfx;

	public AudioClip		m_ImpactRoadSfx;


	// Privates
	float					m_DopplerInit = 0.0f;
	bool					m_bIsPlayingWarningTime = false;
	bool					m_bIsPlayingWarningHeart = false;

	int						m_WindCount = 0;
	float					m_WindStartTime = -1.0f;
	float					m_WindVolumeCoef = 1.0f;
	bool					m_MotorStopped = true;
	/// <summary>
	/// Music volume read in Start; every later frame scales from this value, not from the current
	/// volume.
	/// </summary>
	float					m_MusicVolumeInit = -1.0f;
	float					m_MusicCoef = 1.0f;

	float					m_StartBrakingTime = 0.0f;

	////////////////////////////////////////////////////////////////////////////

	public new static MainAudioManager		instance { get { return AudioSrcManager.instance as MainAudioManager; } }

	///////////////////////////////////////////////////////// Musics & Stream Sfxs

	int						m_FadeIn = 0;
	float					m_FadeMusicStartTime = 0.0f;
	public void PlayGameMusic(bool bFadeIn)
	{
		if(PressStartScreen.instance.CanPlayMusic() == false)
		{
			return;
		}
		m_FadeIn = 0;
		// Zeroing the volume first makes the track start silent before Update ramps it up.
		if(bFadeIn == true)
		{
			m_FadeIn = 1;
			m_FadeMusicStartTime = Time.time;
			AudioSrcManager.ms_MusicSrc.audioSource.volume = 0.0f;
		}
		PlayMusic(m_GameMusic);
	}
	public void StopGameMusic(bool bFadeOut)
	{
		if(bFadeOut == true)
		{
			m_FadeIn = 2;
			m_FadeMusicStartTime = Time.time;
		}
		else
		{
			m_FadeIn = 0;
			StopMusic();
		}
	}

	public void StopGameSounds()
	{
		StopPlayMotor();
		StopWarning(false);
		StopWarning(true);
	}
	public void ResumGameSounds()
	{
		StartPlayMotor(Vector3.zero);
	}


	public void PlayWarning(bool bHeart , Vector3 pos , float vol)
	{
		// While voice 3 is busy only its volume changes, so a heart request during a time warning
		// keeps the warning clip.
		if(IsVoicePlaying(3) == true)
		{
			UpdateVoiceVolume(3 , vol);
			return ;
		}
		PlayOnVoice(3 , bHeart ? m_HeartSfx : m_WarningSfx , pos , vol , 1.0f);
		EnableVoiceLoop(3 , true);

		m_bIsPlayingWarningHeart = bHeart;
		m_bIsPlayingWarningTime = !bHeart;
	}
	public void FinishWarning(bool bHeart)
	{
		if((bHeart == true && m_bIsPlayingWarningHeart == true)
			|| (bHeart == false && m_bIsPlayingWarningTime == true))
		{
			// Turning off looping lets the current pass finish rather than cutting it. Only the
			// matching warning kind is ended.
			EnableVoiceLoop(3 , false);

			m_bIsPlayingWarningHeart = false;
			m_bIsPlayingWarningTime = false;
		}
	}
	public void StopWarning(bool bHeart)
	{
		if((bHeart == true && m_bIsPlayingWarningHeart == true)
			|| (bHeart == false && m_bIsPlayingWarningTime == true))
		{
			if(IsVoicePlaying(3) == false)
			{
				return;
			}
			UpdateVoiceVolume(3 , 0.0f);
			StopVoice(3);
			EnableVoiceLoop(3 , false);

			m_bIsPlayingWarningHeart = false;
			m_bIsPlayingWarningTime = false;
		}
	}

	//************************ Other sfxs ****************** //

	public void							PlayBeep0()
	{
		PlayOnVoice(0 , m_Beep0Sfx , Vector3.zero , 1.0f , 1.0f);
	}
	public void							PlayBeep1()
	{
		PlayOnVoice(0 , m_Beep1Sfx , Vector3.zero , 1.0f , 1.0f);
	}
	public void							PlayIncTime(float oftPitch , float oftVol)
	{
		// Example: oftVol 0.3 gives volume 0.7. The pitch is the base frequency plus oftPitch,
		// lowered at random by up to 0.02.
		PlayOnVoice(0 , m_BeepIncTimeSfx , Vector3.zero , Mathf.Clamp01(0.4f + oftVol) , m_BeepIncTimeFreq + oftPitch - Random.Range(0.0f , 0.02f));
	}
	public void PlayEnterRing(Vector3 pos)
	{
		PlayOnVoice(0 , m_EnterRingSfx , pos , 1.0f , Random.Range(0.9f , 1.0f));
	}
	public void PlayImpact(Vector3 pos , float speedMag)
	{
		float		coef;

		// Speed 25 gives coef 0.5 and a pitch between 0.475 and 0.5. Below speed 15, coef is under
		// 0.3 and nothing plays.
		coef = Mathf.Clamp01(speedMag / 50.0f);
		if(coef < 0.3f)
		{
			return;
		}

		PlayOnVoice(0 , m_ImpactSfx , pos , 1.0f , Random.Range(0.95f , 1.0f) * coef);
	}
	public void PlayImpactRoad(Vector3 pos , float speedMag)
	{
		float		coef;

		if(Ball.instance.CanCameraFollow() == false)
		{
			return;
		}

		coef = Mathf.Clamp01(speedMag / Ball.mc_RefSpeed);
		// The fourth power makes the sound fade fast below reference speed: at half of it, the
		// volume is 0.7 * 0.0625 = 0.044.
		coef = Mathf.Pow(coef , 4.0f);
		PlayOnVoice(0 , m_ImpactRoadSfx , pos , 0.7f * coef , Random.Range(0.9f , 1.0f));
	}

	public void PlayIntro(float vol , float pitch)
	{
		PlayOnVoice(1 , m_IntroSfx , Vector3.zero , vol , pitch);
		EnableVoiceLoop(1 , false);
	}
	public void PlayGameOver()
	{
		PlayOnVoice(1 , m_IntroSfx , Vector3.zero , 0.8f , 0.6f);
		EnableVoiceLoop(1 , false);
		PlayOnVoice(0 , m_IntroSfx , Vector3.zero , 0.5f , 1.41f);
		EnableVoiceLoop(0 , false);
	}

	public void StopPlayMotor()
	{
		m_MotorStopped = true;

		StopVoice(1);
		StopVoice(2);
	}
	public void StartPlayMotor(Vector3 pos)
	{
		m_MotorStopped = false;
		m_WindStartTime = -1.0f;
		m_WindCount = 0;
		m_WindVolumeCoef = 1.0f;

		PlayOnVoice(1 , m_MotorSfx , pos , 0.0f , Random.Range(0.9f , 1.0f));
		EnableVoiceLoop(1 , true);
		
		PlayOnVoice(2 , m_MotorSfx , pos , 0.0f , Random.Range(0.9f , 1.0f));
		EnableVoiceLoop(2 , true);
	}

	public void							UpdatePlayMotor(float onCenterCoef , Vector3 pos , float speed , float pitchCoef , float volCoef)
	{
		float		doppler = m_DopplerInit;
		float		freqCoef = 1.0f;

		// Near the camera wall, the sound position wobbles up to 2 units along the camera's right
		// axis and the doppler falls from its start value to 0. coefDistX reaches 1 at speed 1.3.
		if(Road.instance.IsNearCameraWall(6.6000004f) == true)
		{
			float	coefFreq0;
			float	coefFreq1;
			float	coefDistX;

			coefFreq0 = Mathf.Clamp01(Mathf.Sin(Time.time * Mathf.Lerp(5.0f , 15.0f , speed * 0.3f / Ball.mc_RefSpeed)));
			coefFreq1 = Mathf.Clamp(Mathf.Sin(Time.time * coefFreq0) * 100.0f , -1.0f , 1.0f);
			coefFreq1 *= 2.0f;
			coefDistX = Mathf.Clamp01(speed - 0.3f);
			coefFreq1 = Mathf.Lerp(0.0f , coefFreq1 , coefDistX);
			pos += MainCamera.instance.camera.transform.right * coefFreq1;
			doppler = Mathf.Lerp(m_DopplerInit , 0.0f , coefDistX);
		}

		UpdateVoiceDoppler(1 , doppler);
		UpdateVoiceDoppler(2 , doppler);

		float			pitch = pitchCoef * speed / 100.0f;
		// Volume rises linearly from 0 at speed 10 to volCoef at speed 80; speed 45 gives 0.5 *
		// volCoef. The motor layer on voice 2 also scales by onCenterCoef.
		float			volColl = volCoef * (speed - 10.0f) / (80.0f - 10.0f);
		float			vol = volColl * onCenterCoef;

		pitch *= freqCoef;

		UpdateVoicePitch(1 , pitch);
		UpdateVoicePos(1 , pos);
		UpdateVoiceVolume(1 , volColl);

		// m_WindStartTime above 0 means voice 2 is playing wind; -1 means it is on the motor clip.
		if(m_WindStartTime > 0.0f)
		{
			float			dt = Time.time - m_WindStartTime;

			// Landing swaps voice 2 back to the motor clip at volume 0 and clears the timer. The
			// branch below then sets its pitch and volume in this same call.
			if(Ball.instance.IsOnGround() == true)
			{
				m_WindStartTime = -1.0f;
				PlayOnVoice(2 , m_MotorSfx , pos , 0.0f , Random.Range(0.9f , 1.0f));
			}
			else if(Time.time - Ball.instance.GetStartTime() > 2.0f)
			{
				float		coefOnAir;

				m_WindVolumeCoef = 1.0f;
				coefOnAir = MainCamera.instance.GetInAirShakeCoef();
				coefOnAir = Mathf.Lerp(1.0f , Mathf.Sin(Time.time * 50.0f) , Mathf.Clamp01(coefOnAir * 50.0f));
				coefOnAir = Mathf.Lerp(1.0f , coefOnAir , Mathf.Pow(speed * 0.6f / Ball.mc_RefSpeed , 6.0f));
				coefOnAir = Mathf.Clamp(coefOnAir , 0.0f , 1.0f);
				// Volume ramps as (dt/2)^2 and reaches 0.4 two seconds after the wind starts. It
				// is then scaled by the shake-driven flutter in coefOnAir.
				UpdateVoiceVolume(2 , Mathf.Clamp01(Mathf.Clamp01(Mathf.Pow(dt * 0.5f , 2.0f)) * mc_WindVolume * m_WindVolumeCoef
					* coefOnAir * freqCoef));
				UpdateVoicePitch(2 , Mathf.Lerp(0.4f , 1.3f , speed * 0.6f / Ball.mc_RefSpeed));
			}
		}
		UpdateVoicePos(2 , pos);
		if(m_WindStartTime < 0.0f)
		{
			// Wind starts only when the ball is airborne, the motor layer is nearly silent and
			// speed is over 35.
			if(Ball.instance.IsOnGround() == false && vol < 0.01f && speed > 35.0f)
			{
				m_WindCount++;
				m_WindStartTime = Time.time;
				PlayOnVoice(2 , m_WindSfx , pos , 0.0f , Random.Range(0.95f , 1.05f));
			}
			else
			{
				// The second motor layer plays at 1.837 times the first layer's pitch.
				UpdateVoicePitch(2 , pitch * 1.837f);
				UpdateVoiceVolume(2 , vol);
			}
		}
	}

	//////////////////////////////////////////////// EVENTS

	///////// My events

	void Start()
	{
		base.Start();
		
		m_MusicVolumeInit = AudioSrcManager.ms_MusicSrc.audioSource.volume;

		m_DopplerInit = GetVoiceDoppler(1);
	}

	void Update()
	{
		// While the exit screen is shown nothing below runs, so music and brake state stay frozen.
		if(ExitScreen.IsEnable() == true)
			return;

		if(Game.instance.IsGamePlayRunning() == true && Ball.instance.CanCameraFollow() == false)
		{
			// Decays by a factor of 0.98 per rTime unit while gameplay runs and the camera cannot
			// follow the ball. Otherwise it returns to 1.
			m_MusicCoef *= Mathf.Pow(0.98f , MainBase.rTime);
		}
		else
			m_MusicCoef = 1.0f;

		if(Ball.instance.IsBraking() == true)
		{
			if(m_StartBrakingTime <= 0.0f)
				m_StartBrakingTime = Time.time;

			// The brake sound needs 0.08 s of continuous braking and a free voice 0. It follows
			// the ball only while voice 0 plays the brake clip.
			if(Time.time - m_StartBrakingTime > 0.08f)
			{
				Vector3			pos = Ball.instance.transform.position;

				if(IsVoicePlaying(0) == false)
				{
					PlayOnVoice(0 , m_BrakeSfx , pos , 1.0f ,  Ball.instance.IsOnGround() ? 1.0f : 0.7f);
				}
				if(IsVoicePlaying(0 , m_BrakeSfx) == true)
					UpdateVoicePos(0 , pos);
			}
		}
		else
		{
			m_StartBrakingTime = 0.0f;
		}

		float		musicPitch = 1.0f;
		float		musicVol = m_MusicVolumeInit;

		if(Game.instance.IsGamePlayRunning() == true)
		{
			musicPitch = Mathf.Lerp(musicPitch , musicPitch * 0.95f , Road.instance.GetNightCoef());
			musicVol = Mathf.Lerp(musicVol , musicVol * 0.7f , Road.instance.GetNightCoef());

			// collideCoef stays 0 for 3 s after the collide start time and reaches 1 at 8 s. It
			// blends the pitch toward speedPitch, which is 1 up to speed 35 and falls to 0.8 once
			// speed exceeds 35 by mc_RefSpeed.
			float		collideCoef = Mathf.Clamp01((Time.time - Ball.instance.GetStartCollideTime() - 3.0f) * 0.2f);
			float		speedPitch = Mathf.Lerp(1.0f , 0.8f , (Ball.instance.rigidbody.velocity.magnitude - 35.0f) / Ball.mc_RefSpeed);
			musicPitch = Mathf.Lerp(musicPitch , speedPitch , collideCoef);
		}

		if(m_FadeIn != 0)
		{ 
			float		dt = ((Time.time - m_FadeMusicStartTime) / 3.0f);

			if(m_FadeIn == 2 && dt >= 1.0f)
			{
				StopGameMusic(false);
			}
			else
			{
				dt = Mathf.Clamp01(dt);
				if(m_FadeIn == 1)
				{
					musicVol = Mathf.Lerp(0.0f , musicVol , dt) * m_MusicCoef;
				}
				else if(m_FadeIn == 2)
				{
					musicVol = Mathf.Lerp(musicVol , 0.0f , dt) * m_MusicCoef;
					// A fade-out also drops the pitch linearly to 0 over the 3 seconds.
					musicPitch = Mathf.Clamp01(musicPitch - dt * musicPitch) * m_MusicCoef;
				}
			}
		}
		else
			musicVol *= m_MusicCoef;

		AudioSrcManager.ms_MusicSrc.audioSource.volume = musicVol;
		AudioSrcManager.ms_MusicSrc.audioSource.pitch = musicPitch;
	}
}
