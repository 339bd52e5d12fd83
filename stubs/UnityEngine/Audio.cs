// Stand-in for UnityEngine (not the real engine): audio that plays nothing and logs each call to standard output.
using System;

namespace UnityEngine {
public class AudioClip : Object {
	internal AudioClip(string name) {
		this.name = name;
	}
}

public class AudioSource : Behaviour {
	AudioClip _clip;
	float _volume = 1;
	bool _loop;
	bool _isPlaying;
	bool _isPaused;

	public AudioClip clip {
		get { return _clip; }
		set { _clip = value; }
	}

	public float volume {
		get { return _volume; }
		set { _volume = value; }
	}

	public bool loop {
		get { return _loop; }
		set { _loop = value; }
	}

	public bool isPlaying {
		// Stays true until Stop or Pause; in Unity it turns false when a clip that does not loop
		// finishes.
		get { return _isPlaying; }
	}

	public void Play() {
		_isPlaying = true;
		_isPaused = false;
		log("play", _clip);
	}

	public void PlayOneShot(AudioClip clip, float volumeScale) {
		log("oneshot", clip);
	}

	public void Stop() {
		_isPlaying = false;
		_isPaused = false;
		log("stop", _clip);
	}

	public void Pause() {
		if (_isPlaying) {
			_isPlaying = false;
			_isPaused = true;
		}
		log("pause", _clip);
	}

	public void UnPause() {
		if (_isPaused) {
			_isPlaying = true;
			_isPaused = false;
		}
		log("resume", _clip);
	}

	static void log(string what, AudioClip clip) {
		Console.WriteLine("[audio] {0} {1}", what, clip == null ? "none" : clip.name);
	}
}
}
