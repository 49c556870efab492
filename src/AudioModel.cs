/*
 * Base MonoBehaviour for the game's sound banks. Volume, enable and haptic settings are static, so
 * all instances share them, and PlayerPrefs persists them. Each play method scales a source's
 * volume from its cached inspector value. The current background track is kept in the static
 * activeMusic so enableMusic and setVolumeMusic can act on it. Delayed plays and fades run as
 * coroutines on this component.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;


public class AudioModel : MonoBehaviour {
	public enum Impact { Light, Medium, Heavy, None }

	public static bool hapticEnabled = true;
	public static bool musicEnabled = true;
	public static bool audioEnabled = true;
	public static float musicVolume = 1;
	public static float audioVolume = 1;

	public static AudioSource activeMusic;
	public static float activeMusicBaseVolume = 1;

	[FoldoutGroup("Settings")] public bool debugSounds = false;
	[FoldoutGroup("Settings")] public float pitchStepBig = 0.05f;
	[FoldoutGroup("Settings")] public float pitchStepSmall = 0.02f;
	[FoldoutGroup("Settings")] public float pitchRandomBig = 0.3f;
	[FoldoutGroup("Settings")] public float pitchRandomSmall = 0.1f;
	[FoldoutGroup("Settings")] public int stepOffset = -10;
	[FoldoutGroup("Settings")] public float musicFadeIn = 0.5f;
	[FoldoutGroup("Settings")] public float musicFadeOut = 0.5f;

	/// <summary>
	/// Holds each source's first-seen volume, taken from its inspector setting, so scaling always
	/// starts from that value.
	/// </summary>
	protected Dictionary<AudioSource, float> baseVolume = new Dictionary<AudioSource, float>(); 	// overrides for the volume setting in the component to cache.

	// Traditional formula I guess when it has to be 0-1..
	public static float EffectiveVolume( float pct ) {
		// Maps a 0-1 slider to a gain that stays low for most of the range. For example, 0.5 gives
		// 1 - sqrt(0.75), about 0.134, while 0 gives 0 and 1 gives 1. Squaring first means a
		// negative input gives the same result as its positive.
		return 1 - Mathf.Sqrt( 1 - Mathf.Clamp01( pct * pct ) );
	}

	public float applyBaseVolume(AudioSource src, float pct) {
		// The first call caches the source's current volume. Later calls restore that value before
		// scaling, so repeated calls don't compound. With a base of 0.8 and pct 0.5, every call
		// gives about 0.107, instead of shrinking to about 0.014 on the second call.
		if (!baseVolume.ContainsKey(src)) {
			baseVolume[src] = src.volume;
		} else {
			src.volume = baseVolume[src];
		}
		return src.volume = EffectiveVolume(pct) * src.volume;
	}

	public static void loadSettings() {
		int _haptic = PlayerPrefs.GetInt("Setting-haptic", 1);
		// Volumes are stored as whole percentages, defaulting to 75 and 60, and converted to 0-1
		// below.
		int _audioVol = PlayerPrefs.GetInt("AudioVolume", 75);
		int _musicVol = PlayerPrefs.GetInt("MusicVolume", 60);
		int _audio = PlayerPrefs.GetInt("AudioEnabled", 1);
		int _music = PlayerPrefs.GetInt("MusicEnabled", 1);

		// The Skillz SDK's own sound and music volumes are set to zero whenever settings load.
		SkillzCrossPlatform.setSFXVolume (0.0f);
		SkillzCrossPlatform.setSkillzMusicVolume (0.0f);

		hapticEnabled = _haptic != 0;
		audioEnabled = _audio != 0;
		musicEnabled = _music != 0;
		audioVolume = Mathf.Clamp01(_audioVol / 100f);
		musicVolume = Mathf.Clamp01(_musicVol / 100f);
	}	
	public static void enableHaptic (bool enabled) {
		if (hapticEnabled != enabled) {
			hapticEnabled = enabled;
			PlayerPrefs.SetInt("Setting-haptic", enabled?1:0);
		}
	}

	public static void enableAudio (bool enabled) {
		if (audioEnabled != enabled) {
			audioEnabled = enabled;
			PlayerPrefs.SetInt("AudioEnabled", enabled?1:0);
		}
	}
	
	public static void enableMusic (bool enabled) {
		if (musicEnabled != enabled) {
			musicEnabled = enabled;
			PlayerPrefs.SetInt("MusicEnabled", enabled?1:0);
			if (activeMusic != null) {
				if (enabled)
					activeMusic.Play();
				else
					activeMusic.Pause();
			}
		}
	}

	/// <summary>
	/// The value is stored unclamped, and it is persisted rounded to a percentage, so 0.756 is
	/// saved as 76.
	/// </summary>
	public static void setVolumeAudio( float value ) {
		if (audioVolume != value) {
			audioVolume = value;
			PlayerPrefs.SetInt("AudioVolume", Mathf.RoundToInt(value * 100f) );
		}
	}
	public static void setVolumeMusic( float value ) {
		float _value = Mathf.Clamp01(value);
		if (musicVolume != _value) {
			musicVolume = _value;
			PlayerPrefs.SetInt("MusicVolume", Mathf.RoundToInt(_value * 100f) );
			if (activeMusic != null) {
				// Uses the cached base volume of the track rather than its current volume, so
				// moving the slider repeatedly doesn't compound.
				activeMusic.volume = EffectiveVolume( _value ) * activeMusicBaseVolume;
			}
		}
	}

	public bool PlayPitched(AudioSource src, int pitchSteps = 0, int size = 0) {
		if (src == null)
			return false;
		
		// Pitch steps shift from stepOffset. With the small step of 0.02 and offset -10,
		// pitchSteps 0 gives pitch 0.8 and pitchSteps 12 gives 1.04. Pitch is set even when audio
		// is off.
		float baseStep = size <= 0 ? pitchStepSmall : pitchStepBig;
		src.pitch = 1 + (baseStep * (pitchSteps + stepOffset));
		
		if (audioEnabled && audioVolume > 0) {
			applyBaseVolume(src, audioVolume);
			if (debugSounds)
				Debug.LogFormat("Playing Pitched Clip: {0}, pitch: {1}", src, src.pitch);
			
			src.Play();
			return true;
		}
		return false;
	}
	
	public bool PlayRandomPitch(AudioSource[] srcs) {
		if(srcs == null || srcs.Length == 0 )
			return false;
		
		int srcsIndex = UnityEngine.Random.Range(0, srcs.Length);
		return PlayRandomPitch(srcs[srcsIndex]);
	}
	
	public bool PlayRandomPitch(AudioSource src, int size = 0, float delay = 0) {
		if (src == null)
			return false;
		
		// Pitch is drawn from within one step of 1, so size 0 gives 0.9 to 1.1.
		float baseStep = size <= 0 ? pitchRandomSmall : pitchRandomBig;
		src.pitch = 1 + UnityEngine.Random.Range(-baseStep, baseStep);
		
		if (audioEnabled && audioVolume > 0) {
			applyBaseVolume(src, audioVolume);
			if (delay > 0) {
				if (debugSounds)
					Debug.LogFormat("Playing Random Clip: {0}, delay: {1}", src, delay);
				src.PlayDelayed(delay);
			}
			else {
				if (debugSounds)
					Debug.LogFormat("Playing Random Clip: {0}", src);
				src.Play();
			}
			return true;
		}
		return false;
	}

	public bool Play(AudioSource src, float delay = 0) {
		if (src == null)
			return false;
		
		if (audioEnabled && audioVolume > 0) {
			applyBaseVolume(src, audioVolume);
			if (delay > 0) {
				if (debugSounds) // for some reason, object concatenation has to be outside the debug call for it to not be inserted into builds
					Debug.LogFormat("Playing Clip: {0}, delay:{1}", src, delay);
				src.PlayDelayed(delay);
			}
			else {
				if (debugSounds)
					Debug.LogFormat("Playing Clip: {0}", src);
				src.Play();
			}
			return true;
		}
		return false;
	}
	
	public bool Play(AudioSource[] srcs) {
		// The array itself isn't null-checked, and the chosen element is played with no delay.
		if(srcs.Length == 0)
			return false;
		int srcsIndex = UnityEngine.Random.Range(0, srcs.Length);
		return Play(srcs[srcsIndex]);
	}

	public bool Play(AudioSource[] srcs, int index, float delay = 0) {
		if(srcs.Length == 0 )
			return false;
		// Clamps the index into range: -3 picks the first source and 10 on a four-element array
		// picks the last.
		int srcsIndex = Mathf.Max(0, Mathf.Min(index, srcs.Length - 1));
		return Play(srcs[srcsIndex], delay);
	}

	public bool PlayDelayed(AudioSource src, float delay, int pitchSteps, int size) {
		if (src == null)
			return false;
		
		if (audioEnabled && audioVolume > 0) {
			if (debugSounds)
				Debug.LogFormat("Playing Delayed Clip: {0}", src);
			applyBaseVolume(src, audioVolume);
			// The volume is applied now, while the pitch is computed and playback starts inside
			// the callback after the delay. Because this is a coroutine on this component, it
			// stops if the component's object is disabled or destroyed first.
			StartCoroutine(Anims.delay(delay, () => {
				float baseStep = size <= 0 ? pitchStepSmall : pitchStepBig;
				src.pitch = 1 + (baseStep * (pitchSteps + stepOffset));
				src.Play();
			}));
			
			return true;
		}
		return false;
	}

	public bool PlayDelayed(AudioSource src, float delay) {
		if (src == null)
			return false;
		
		if (audioEnabled && audioVolume > 0) {
			if (debugSounds)
				Debug.LogFormat("Playing Delayed Clip: {0}", src);
			applyBaseVolume(src, audioVolume);
			StartCoroutine(Anims.delay(delay, () => { src.Play(); }));
			
			return true;
		}
		return false;
	}

	public bool PlayDelayed(AudioSource[] srcs, float delay = 0) {
		if(srcs.Length == 0 )
			return false;

		int srcsIndex = UnityEngine.Random.Range(0, srcs.Length);
		return PlayDelayed(srcs[srcsIndex], delay);
	}

	public bool PlayDelayed(AudioSource[] srcs, int index, float delay = 0) {
		if(srcs.Length == 0 )
			return false;
		int srcsIndex = Mathf.Max(0, Mathf.Min(index, srcs.Length - 1));

		return PlayDelayed(srcs[srcsIndex], delay);
	}

	public bool PlayLoop(AudioSource src, bool animated = false) {
		if (src == null)
			return false;
		
		// A source that is already playing is left alone, so repeated calls don't restart a loop.
		if (audioEnabled && audioVolume > 0  && !src.isPlaying) {
			if (debugSounds)
				Debug.LogFormat("Playing Looping Clip: {0}", src);
			
			applyBaseVolume(src, audioVolume);
			src.Play();
			if (animated)
				StartCoroutine (Anims.fadeIn (src, audioVolume, musicFadeIn, 0, Anims.Modes.EaseIn));
			return true;
		}
		return false;
	}

	public bool SetLoopVolume(AudioSource src, float pct) {
		if (src == null)
			return false;
		
		if (audioEnabled && audioVolume > 0) {
			// Scales from the global audio setting times pct, not from the cached base volume. If
			// audio is off, the source is muted and false is returned.
			src.volume = EffectiveVolume(audioVolume) * pct;
			return true;
		}
		src.volume = 0;
		return false;
	}
	
	public bool StopLoop(AudioSource src, bool animated = false) {
		if (src == null)
			return false;
		
		// Returns false when the source is not playing. With animated set, Stop is called only
		// after the fade ends.
		if (src.isPlaying) {
			if (animated) {
				StartCoroutine (Anims.fadeOut (src, musicFadeOut, 0, Anims.Modes.EaseInOut, delegate() {
					src.Stop();
				}));
			}
			else
				src.Stop();
			return true;
		}
		return false;
	}

	public void Stop(AudioSource src) {
		if (src != null)
			src.Stop();
	}

	/// <summary>
	/// Plays the background music, with optional animated fade between the new and currently playing tracks.
	/// </summary>
	public bool PlayMusic(AudioSource src, bool animated = true, bool forceRestart = false, float delay = 0) {
		// A request for the current track is ignored unless forceRestart is set.
		if (src == null || (src == activeMusic && !forceRestart))
			return false;
		
		if (activeMusic != null && activeMusic != src)
			StopMusic (activeMusic, animated);
		
		// n^2 because slider.
		applyBaseVolume(src, musicVolume);
		// activeMusic is set even when music is disabled, so a later enableMusic(true) can start
		// it.
		activeMusic = src;
		// baseVolume holds the untouched inspector volume cached by applyBaseVolume, and
		// setVolumeMusic scales from it.
		activeMusicBaseVolume = baseVolume[src]; // save target volume in addition to current volume.

		if (musicEnabled && musicVolume > 0 ) {
			if (debugSounds)
				Debug.LogFormat("Playing Music Clip: {0}", src);
		
			if (animated)
				StartCoroutine (Anims.fadeIn (activeMusic, musicVolume, musicFadeIn, delay, Anims.Modes.EaseIn));

			activeMusic.Play ();
			return true;
		}
		return false;
	}
	public bool PlayMusic (AudioSource[] srcs, bool animated = false, bool forceRestart = false) {
		// Picks a random track when there are several and the only one when there is one. An empty
		// array returns false.
		if(srcs.Length > 1 ) {
			int srcsIndex = UnityEngine.Random.Range(0, srcs.Length);
			return PlayMusic(srcs[srcsIndex],animated,forceRestart);
		} else if (srcs.Length > 0) {
			return PlayMusic(srcs[0], animated, forceRestart);
		}
		return false;
	}

	public bool ResumeMusic (bool animated = false) {
		if(activeMusic != null) {
			if (animated)
				StartCoroutine(Anims.fadeIn(activeMusic, musicVolume, musicFadeIn, 0, Anims.Modes.EaseIn));
			
			applyBaseVolume(activeMusic, musicVolume);
			// Returns true whenever a track is active, even if music is disabled and nothing
			// plays.
			if (musicEnabled && musicVolume > 0) {
				activeMusic.Play();
			}
			
			return true;
		}
		return false;
	}
	public bool PauseMusic(bool animated = false) {
		if(activeMusic != null) {
			if (animated) {
				// The source is captured locally so the callback pauses the track that was faded,
				// even if activeMusic changes before the fade ends.
				AudioSource fading = activeMusic;
				StartCoroutine(Anims.fadeOut(fading, musicFadeOut, 0, Anims.Modes.EaseIn, delegate() {
					fading.Pause();
				}));
			}
			else {
				// A volume of 0 gives EffectiveVolume 0, muting the track before pausing.
				// ResumeMusic reapplies the music volume.
				applyBaseVolume(activeMusic, 0);
				activeMusic.Pause();
			}
			return true;
		}
		return false;
	}

	void FadeOutAnimated(AudioSource src) {
		StartCoroutine (Anims.fadeOut (src, musicFadeOut, 0, Anims.Modes.EaseIn, delegate() {
			src.Stop ();
		}));
  	}

	/// <summary>
	/// activeMusic is kept after stopping, so ResumeMusic can play the same track again.
	/// </summary>
	public bool StopMusic(bool animated = false) {
		if(activeMusic != null) {
			if (animated)
				FadeOutAnimated(activeMusic);
			else
				activeMusic.Stop();
			return true;
		}
		return false;
	}

	/// <summary>
	/// PlayMusic uses this to stop the outgoing track, fading it by default.
	/// </summary>
	public void StopMusic( AudioSource src, bool animated = true ) {
		if (src == null)
			return;

		if (animated) {
			StartCoroutine (Anims.fadeOut (src, musicFadeOut, 0, Anims.Modes.EaseIn, delegate() {
				src.Stop ();
			}));
		} else {
			src.Stop ();
		}
	}

	public void PauseListener() {
	}

	public void ResumeListener() {
	}

	/// <summary>
	/// Empty here. HomeAudioModel overrides it to stop its own clips.
	/// </summary>
	public virtual void StopTrailingSounds()
	{
		
	}

	public void triggerImpact(Impact which) {
		TriggerImpact(which);
	}
	
	/// <summary>
	/// Impact.None matches no case and does nothing. Nothing happens when haptics are off or no
	/// iOSHapticController instance exists.
	/// </summary>
	public static void TriggerImpact(Impact which, float delay = 0) {
		if (!hapticEnabled)
			return;
		if (iOSHapticController.instance == null)
			return;

		switch (which) {
		case Impact.Heavy:
				iOSHapticController.instance.TriggerImpactHeavy();
			break;
		case Impact.Medium:
				iOSHapticController.instance.TriggerImpactMedium();
			break;
		case Impact.Light:
				iOSHapticController.instance.TriggerImpactLight();
			break;
		}
	}
}
