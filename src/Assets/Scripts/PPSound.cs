/*
 * Plays one-shot sound effects and a single looping music track through two AudioSources, each
 * created on first use. Clips are loaded from Resources by path and cached. While the sound flag
 * is off, effects are skipped and BGM only records the requested name. ResumeBgm later compares
 * that name with the track in the player (_playingBgmName) and unpauses or restarts it.
 */
using System.Collections.Generic;
using UnityEngine;
using BBGamelib;
using game.model;

public static class PPSound {
	private const string SOUNDS = "sounds/";
	private const string MUSICS = "musics/";
	private const string HOME = "home";
	private const float DEFAULT_SOUND_VOLUME = 1f;
	// the music sits under the sound effects
	private const float BGM_VOLUME = 0.6f;
	private const float BGM_VOLUME_DOWN = 0.2f;

	private static bool _soundFlag = true;
	private static float _soundVolume = DEFAULT_SOUND_VOLUME;

	private static AudioSource _soundSource;
	private static AudioSource _bgmSource;
	/// <summary>
	/// Resources.Load returns null for a missing path, and that null is cached too, so a missing
	/// clip is looked up only once.
	/// </summary>
	private static Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();

	// the music the game asks for, kept while the sound is off so that ResumeBgm can start it
	private static string _bgmName;
	// the music in the player, playing or paused
	private static string _playingBgmName;
	private static bool _isBgmPaused;

	/// <summary>
	/// The setter only stores the flag; music already playing keeps playing until PauseBgm or
	/// StopBgm.
	/// </summary>
	public static bool SOUND_FLAG {
		get { return _soundFlag; }
		set { _soundFlag = value; }
	}

	public static float SoundVolume {
		get { return _soundVolume; }
		set { _soundVolume = value; }
	}

	public static void ResetSoundVolume() {
		_soundVolume = DEFAULT_SOUND_VOLUME;
	}

	public static void Sound(string name) {
		if (!_soundFlag || string.IsNullOrEmpty(name)) {
			return;
		}
		soundSource.PlayOneShot(getClip(SOUNDS + name), _soundVolume);
	}

	public static void SoundBtn() {
		Sound("btn");
	}

	public static void SoundChest() {
		Sound("chest");
	}

	public static void SoundBuy() {
		Sound("buy");
	}

	/// <summary>
	/// Drops the music to 0.2 for the given seconds, using a delayed action on the running scene.
	/// It does nothing when music is absent or paused.
	/// </summary>
	public static void SoundWithBgmVolumDown(string name, float seconds) {
		Sound(name);

		CCNode scene = CCDirector.sharedDirector.runningScene;
		if (!_soundFlag || _playingBgmName == null || _isBgmPaused || scene == null) {
			return;
		}
		bgmSource.volume = BGM_VOLUME_DOWN;
		scene.runAction(CCSequence.Actions(new CCDelayTime(seconds), new CCCallBlock(resetBgmVolume)));
	}

	public static void BGM(string name) {
		_bgmName = name;
		if (!_soundFlag) {
			return;
		}
		// Asking for the track already loaded never restarts it; it only unpauses it if it was
		// paused.
		if (_playingBgmName == name) {
			if (_isBgmPaused) {
				bgmSource.UnPause();
				_isBgmPaused = false;
			}
			return;
		}

		AudioSource source = bgmSource;
		if (_playingBgmName != null) {
			source.Stop();
		}
		source.clip = getClip(MUSICS + name);
		source.loop = true;
		source.volume = BGM_VOLUME;
		source.Play();
		_playingBgmName = name;
		_isBgmPaused = false;
	}

	public static void BGM(Theme theme) {
		BGM(theme.name);
	}

	public static void BGM_HOME() {
		BGM(HOME);
	}

	/// <summary>
	/// Clears the playing name but keeps _bgmName, so a later ResumeBgm starts that track again
	/// from the beginning.
	/// </summary>
	public static void StopBgm() {
		stopMusic();
	}

	public static void PauseBgm() {
		if (_playingBgmName == null || _isBgmPaused) {
			return;
		}
		bgmSource.Pause();
		_isBgmPaused = true;
	}

	public static void ResumeBgm() {
		if (!_soundFlag) {
			return;
		}
		// After PauseBgm the same track is unpaused. After StopBgm, or a BGM call while sound was
		// off, the playing name differs and the track is started anew.
		if (_isBgmPaused && _playingBgmName == _bgmName) {
			bgmSource.UnPause();
			_isBgmPaused = false;
		}
		else if (_playingBgmName != _bgmName) {
			BGM(_bgmName);
		}
	}

	static void stopMusic() {
		if (_playingBgmName != null) {
			bgmSource.Stop();
		}
		_playingBgmName = null;
		_isBgmPaused = false;
	}

	/// <summary>
	/// Reads the field, not the property, so restoring the volume never creates a source.
	/// </summary>
	static void resetBgmVolume() {
		if (_bgmSource != null) {
			_bgmSource.volume = BGM_VOLUME;
		}
	}

	static AudioClip getClip(string path) {
		AudioClip clip;
		if (!_clips.TryGetValue(path, out clip)) {
			clip = Resources.Load<AudioClip>(path);
			_clips[path] = clip;
		}
		return clip;
	}

	static AudioSource soundSource {
		get {
			// Unity's == also reports a destroyed object as null, so a source lost with its
			// GameObject is created again.
			if (_soundSource == null) {
				_soundSource = new GameObject("PPSound.sound").AddComponent<AudioSource>();
			}
			return _soundSource;
		}
	}

	static AudioSource bgmSource {
		get {
			if (_bgmSource == null) {
				_bgmSource = new GameObject("PPSound.bgm").AddComponent<AudioSource>();
			}
			return _bgmSource;
		}
	}
}
