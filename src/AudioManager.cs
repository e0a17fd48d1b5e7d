using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the music (one track at a time, cross-faded) and the sound effects, and keeps the
/// music and sound mute settings. Clips loaded by path are cached until FreeMemory.
/// </summary>
public class AudioManager : MonoBehaviour
{
	private const float DEFAULT_CROSS_FADE_DURATION = 1f;

	private AudioSource musicSource;
	private AudioSource sfxSource;
	private bool musicPlaying;
	private Dictionary<string, AudioClip> clipsCache = new Dictionary<string, AudioClip>();

	private bool musicMuted;
	private bool sfxMuted;

	private bool crossFading;
	private bool nextMusicStarted;
	private AudioClip nextMusic;
	private float crossFadeDuration;
	private float crossFadeTime;
	private EventDelegate.Callback onCrossFadeDone;

	void Awake()
	{
		// The music source is the first AudioSource of the object, the one GetComponent returns.
		musicSource = gameObject.AddComponent<AudioSource>();
		sfxSource = gameObject.AddComponent<AudioSource>();
	}

	void Start()
	{
		SettingsManager settingsManager = InstanceManager.SettingsManager;
		if(settingsManager != null)
		{
			if(!settingsManager.IsMusicEnabled())
			{
				MuteMusic();
			}

			if(!settingsManager.IsSoundEnabled())
			{
				MuteSfx();
			}
		}
	}

	/// <summary>
	/// Half-way through a cross-fade the new track starts; at its end the fade is over. It runs in
	/// real time, so a paused game still changes music.
	/// </summary>
	void Update()
	{
		if(!crossFading)
		{
			return;
		}

		crossFadeTime += Time.unscaledDeltaTime;

		if(!nextMusicStarted && crossFadeTime >= crossFadeDuration * 0.5f)
		{
			StartNextMusic();
		}

		if(crossFadeTime >= crossFadeDuration)
		{
			EndCrossFade();
		}
	}

	//------------------------------------------------------------------------------------
	// Music
	//------------------------------------------------------------------------------------
	public void MusicCrossFade(AudioClip _music)
	{
		MusicCrossFade(_music, DEFAULT_CROSS_FADE_DURATION, true, false, null);
	}

	public void MusicCrossFade(string _musicPath, float _duration, bool _loop, bool _restartIfPlaying, EventDelegate.Callback _onDone)
	{
		MusicCrossFade(LoadClip(_musicPath), _duration, _loop, _restartIfPlaying, _onDone);
	}

	/// <summary>
	/// Changes the music to another track (there is no sound, so loop only names the intent). The
	/// same track already playing keeps playing unless it has to restart. The callback runs when
	/// the cross-fade is over.
	/// </summary>
	public void MusicCrossFade(AudioClip _music, float _duration, bool _loop, bool _restartIfPlaying, EventDelegate.Callback _onDone = null)
	{
		if(_music != null && _music == musicSource.clip && musicPlaying && !_restartIfPlaying)
		{
			if(_onDone != null)
			{
				_onDone();
			}
			return;
		}

		nextMusic = _music;
		nextMusicStarted = false;
		crossFadeDuration = Mathf.Max(0f, _duration);
		crossFadeTime = 0f;
		onCrossFadeDone = _onDone;
		crossFading = true;

		if(crossFadeDuration <= 0f || !musicPlaying)
		{
			StartNextMusic();
			EndCrossFade();
		}
	}

	private void StartNextMusic()
	{
		nextMusicStarted = true;
		musicSource.Stop();
		musicSource.clip = nextMusic;
		musicPlaying = nextMusic != null;
		if(musicPlaying && !musicMuted)
		{
			musicSource.Play();
		}
	}

	private void EndCrossFade()
	{
		crossFading = false;
		nextMusic = null;

		EventDelegate.Callback onDone = onCrossFadeDone;
		onCrossFadeDone = null;
		if(onDone != null)
		{
			onDone();
		}
	}

	public void MuteMusic()
	{
		musicMuted = true;
		musicSource.Stop();
	}

	public void UnMuteMusic()
	{
		musicMuted = false;
		if(musicPlaying)
		{
			musicSource.Play();
		}
	}

	//------------------------------------------------------------------------------------
	// Sound effects
	//------------------------------------------------------------------------------------
	public void MuteSfx()
	{
		sfxMuted = true;
		sfxSource.Stop();
	}

	public void UnMuteSfx()
	{
		sfxMuted = false;
	}

	public void PlayClip(string _clipPath)
	{
		PlayClip(LoadClip(_clipPath));
	}

	public void PlayClip(AudioClip _clip)
	{
		PlayClipAtPoint(_clip, Vector3.zero, 1f);
	}

	/// <summary>
	/// Sounds are not placed in space, so the position does not change how they play.
	/// </summary>
	public void PlayClipAtPoint(AudioClip _clip, Vector3 _position, float _volume = 1f)
	{
		if(_clip != null && !sfxMuted && _volume > 0f)
		{
			sfxSource.clip = _clip;
			sfxSource.Play();
		}
	}

	/// <summary>
	/// Plays the sound from the followed object itself, so it moves with it.
	/// </summary>
	public void PlayClipAndFollow(AudioClip _clip, Transform _target, float _volume)
	{
		if(_target == null)
		{
			PlayClipAtPoint(_clip, Vector3.zero, _volume);
		}
		else if(_clip != null && !sfxMuted && _volume > 0f)
		{
			AudioSource source = _target.gameObject.AddComponent<AudioSource>();
			source.clip = _clip;
			source.Play();
		}
	}

	//------------------------------------------------------------------------------------
	// Clips
	//------------------------------------------------------------------------------------
	private AudioClip LoadClip(string _path)
	{
		AudioClip clip = null;
		if(!string.IsNullOrEmpty(_path) && !clipsCache.TryGetValue(_path, out clip))
		{
			clip = Resources.Load(_path, typeof(AudioClip)) as AudioClip;
			if(clip != null)
			{
				clipsCache.Add(_path, clip);
			}
		}

		return clip;
	}

	public void FreeMemory()
	{
		clipsCache.Clear();
	}
}
