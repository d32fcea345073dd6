/*
 * Runs one persistent audio player that owns a music source, a one-shot sound source, a special
 * source for sounds that duck the music, and named custom sources created on demand. Scene load
 * and unload events pick the music track and start or stop the "map_amb" loop. Sounds are played
 * by coroutines after a short delay, and a queue of pending names limits and staggers repeats of
 * the same sound. Volume changes run through one fade coroutine, and for the music only one fade
 * runs at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AudioManager : MonoBehaviour
{
    public GameObject musicSourceObject;
    public GameObject soundSourceObject;
    public GameObject specialSoundSourceObject;

    public static AudioManager Instance { get; private set; }

    private readonly List<AudioColContol> _soundTimerQueue = new List<AudioColContol>();

    private AudioSource _musicSource;
    private AudioSource _soundSource;
    private AudioSource _specialSoundSource;
    private Dictionary<string, AudioSource> _customSources;

    private Coroutine _musicFadeCoroutine;

    private const int MAX_COL_IDENTITY_SOUNDS = 2;

    private void Awake()
    {
        _soundSource = soundSourceObject.GetComponent<AudioSource>();
        _specialSoundSource = specialSoundSourceObject.GetComponent<AudioSource>();
        _musicSource = musicSourceObject.GetComponent<AudioSource>();

        _customSources = new Dictionary<string, AudioSource>();

		// Components are fetched before this check, so a duplicate gets them too before it
		// destroys itself; only the first instance subscribes to scene events and survives scene
		// loads.
		if(!Instance)
        {
            SceneManager.sceneLoaded += PlayMusicOnLoadScene;
            SceneManager.sceneUnloaded += OnSceneUnloaded;
            Instance = this;
            DontDestroyOnLoad(transform.gameObject);
        }
        else Destroy(gameObject);
    }

    #region MUSIC

    /// <summary>
    /// After waiting idle seconds, this steps the volume every 0.1 s, by -0.15 going down and +0.05
    /// going up, until it reaches volumeLimit or 1 - volumeLimit. Fading from 1 down to 0.25 takes
    /// five steps, about 0.5 s, and fading from 0 up to 1 takes twenty steps, about 2 s. The
    /// callback also runs if the source is destroyed partway through.
    /// </summary>
    IEnumerator PlayFading(AudioSource source, bool fadingDown, float volumeLimit = 0f, Action callback = null, float idle = 0f)
    {
        yield return new WaitForSeconds(idle);
        if (source == null)
        {
            if (callback != null) callback();
            yield break;
        }

        while (fadingDown ? source.volume > volumeLimit : source.volume < 1f - volumeLimit)
        {
            yield return new WaitForSeconds(0.1f);

            if (source == null)
            {
                if (callback != null) callback();
                yield break;
            }

            source.volume += fadingDown ? -0.15f : 0.05f;

            if(!fadingDown && source.volume > 1f)
            {
                source.volume = 1f - volumeLimit;
            }
            else if(fadingDown && source.volume < 0f)
            {
                source.volume = volumeLimit;
            }
        }

        if (callback != null) callback();
    }

    public void PlayMusicOnLoadScene(Scene scene, LoadSceneMode mode)
    {
        PlayMusic(scene.name);

        // The Loader scene keeps whatever track PlayMusic chose, starts the ambient loop and fades
        // the music out under it; unloading Loader reverses both.
        if (scene.name == "Loader")
        {
            PlayInCustomSource("map_amb", true);

            StopFadeMusicCoroutine();
            FadeMusic(true);
        }
    }

    public void OnSceneUnloaded(Scene scene)
    {
        if (scene.name == "Loader")
        {
            FadeMusic(false);

            ClearCustomSound("map_amb");
        }
    }

    public void PlayMusic(string sceneName)
    {
        // With music disabled, this returns early only once a clip is set; the first call still
        // loads the track, muted, so turning music on later has something to play.
        if (!SettingsManager.IsMusicEnable() && _musicSource.clip != null) return;

        string songName = string.Empty;

        switch (sceneName)
        {
            case "Intro":
                songName = "game_theme_sketch_1_1";
                break;
			
            case "LocationUI":
                songName = "map_theme_sketch_1_1";
                break;
			
            case "Level":
                songName = "game_theme_sketch_1_1";
                break;
        }
				
        // The first track starts at volume 0 and fades up.
        if(_musicSource.clip == null)
        {
            _musicSource.volume = 0f;
            SetMusic(songName);

            if (!SettingsManager.IsMusicEnable())
            {
                _musicSource.mute = true;
            }
				
            FadeMusic(false);
        }
        else if(songName == string.Empty)
        {
            StopFadeMusicCoroutine();
            FadeMusic(true);
        }
        else
        {
            // Switching tracks sets the volume to 0 and starts no fade here.
            _musicSource.volume = 0f;
            SetMusic(songName);
        }
    }

    public void FadeMusic(bool fadingDown, float volumeLimit = 0f, Action callback = null, float idle = 0f)
    {
        // Stopping the previous fade first keeps two coroutines from pushing the music volume in
        // opposite directions.
        StopFadeMusicCoroutine();
        _musicFadeCoroutine = StartCoroutine(PlayFading(_musicSource, fadingDown, volumeLimit, callback, idle));
    }

    private void StopFadeMusicCoroutine()
    {
		if(_musicFadeCoroutine != null) StopCoroutine(_musicFadeCoroutine);
	}

    private void SetMusic(string audioName)
    {
        var audioClip = GetAudioClip(audioName);

        if (audioClip != null)
        {
            // Asking for the clip already loaded neither restarts nor interrupts it.
            if (_musicSource.clip == audioClip) return;

            _musicSource.clip = audioClip;
            _musicSource.Play();
        }
    }

    public void TurnOffMusic()
    {
        _musicSource.mute = true;
    }

    public void TurnOnMusic()
    {
        _musicSource.mute = false;
    }

    #endregion

    #region SOUNDS

    /// <summary>
    /// Polls every 0.15 s until the sound ends, clears its clip, and then fades the music back up.
    /// The loop also ends if the source is destroyed or its clip is cleared elsewhere, for example
    /// by FadeSound.
    /// </summary>
    private IEnumerator FadeMusicWhileSound(AudioSource soundSource = null)
    {
        if (!soundSource) soundSource = _specialSoundSource;

        while (soundSource && soundSource.clip != null)
        {
            if (!soundSource.isPlaying) soundSource.clip = null;
            yield return new WaitForSeconds(0.15f);
        }

        FadeMusic(false);
    }

    /// <summary>
    /// Each call creates a child object and source keyed by audioName. A looped source lasts until
    /// ClearCustomSound or ClearCustomSounds removes it, and a one-off source is destroyed idle
    /// plus the clip's length seconds later.
    /// </summary>
    public void PlayInCustomSource(string audioName, bool isLooped = false, bool needSetFadingBackground = false, float idle = 0.05f)
    {
        var customSource = new GameObject();
        customSource.transform.parent = transform;

        AudioSource audio = customSource.AddComponent<AudioSource>();
        audio.mute = !SettingsManager.IsSoundEnable();
        audio.playOnAwake = false;

        AudioClip audioClip = GetAudioClip(audioName);
        audio.clip = audioClip;
        // Dictionary.Add throws if the name is already present, so a custom source must be cleared
        // before the same name is played again.
        _customSources.Add(audioName, audio);

        if (isLooped)
        {
            audio.loop = isLooped;
        }
        else
        {
            StartCoroutine(ClearSoundCoroutine(idle + audioClip.length, audioName));
        }
        StartCoroutine(PlaySoundPost(audioName, needSetFadingBackground, idle, audio));
    }

    public IEnumerator ClearSoundCoroutine(float delay, string name)
    {
        yield return new WaitForSeconds(delay);
        ClearCustomSound(name);
    }

    /// <summary>
    /// Removing a missing name does nothing, so this also copes with a source that was already
    /// cleared.
    /// </summary>
    public void ClearCustomSound(string name)
    {
        _customSources.TryGetValue(name, out var customAudioSource);
        _customSources.Remove(name);
        if (customAudioSource != null) Destroy(customAudioSource.gameObject);
    }

    public void PlaySound(string audioName, bool needSetFadingBackground = false, float idle = 0.05f)
    {
        if (!SettingsManager.IsSoundEnable()) return;
		
        float delay = idle;

        var sameSounds = _soundTimerQueue.FindAll((AudioColContol o) => o.AudioName.Equals(audioName));
        
        // When one or two entries with this name are queued, the new one waits the idle time plus
        // the delay of the last one queued. With idle 0.05 the repeats are delayed 0.05, 0.10 and
        // 0.15. With three or more queued, as "crystalCount" allows, the delay falls back to just
        // idle.
        if (sameSounds.Count > 0 && sameSounds.Count < 3) delay += _soundTimerQueue[_soundTimerQueue.FindLastIndex((AudioColContol o) => o.AudioName.Equals(audioName))].Delay;

        int maxCountForSameSounds = MAX_COL_IDENTITY_SOUNDS;

        switch (audioName)
        {
            case "fruitShuffle":
                maxCountForSameSounds = 1;
                break;
            case "crystalCount":
                maxCountForSameSounds = 4;
                break;
        }

        // Names not listed here allow two queued copies. "fruitShuffle" allows one at a time and
        // "crystalCount" allows four; further requests are dropped, not deferred.
        if (sameSounds.Count < maxCountForSameSounds)
        {
            _soundTimerQueue.Add(new AudioColContol(delay, audioName));
            StartCoroutine(PlaySoundPost(audioName, needSetFadingBackground, delay));
        }
    }

    private IEnumerator PlaySoundPost(string audioName, bool needSetFadingBackground = false, float idle = 0.05f, AudioSource customAudioSource = null)
    {
        yield return new WaitForSeconds(idle);
        var audioClip = GetAudioClip(audioName);

        var src = customAudioSource;

        if (audioClip != null)
        {
            // Ducks music down to 0.25 until the sound ends, then restores it. Every other custom
            // source, ambient loops included, is faded out and destroyed.
            if (needSetFadingBackground)
            {
                if (!src) src = _specialSoundSource;

                src.clip = audioClip;
                src.volume = 1f;
                src.Play();
                Action onFadingEnd = () => StartCoroutine(FadeMusicWhileSound(src));

                FadeMusic(true, 0.25f, onFadingEnd);
				
                ClearCustomSounds(except: customAudioSource);
            }
            else if(!src)
            {
                _soundSource.PlayOneShot(audioClip);
            }
            else
            {
                src.Play();
            }
        }

        // The queue entry stays for a second wait of the same length and then frees a slot. The
        // entry removed is the oldest with this name, which is not always the one this call added.
        yield return new WaitForSeconds(idle);
        AudioColContol removingEl = _soundTimerQueue.Find((AudioColContol o) => o.AudioName.Equals(audioName));
        if (removingEl != null)
        {
            _soundTimerQueue.Remove(removingEl);
        }
    }

    private void ClearCustomSounds(bool withFade = true, AudioSource except = null)
    {
        Action<AudioSource> onCustomSourceFadingDownEnd = source =>
        {
            if (source != null) Destroy(source.gameObject);
        };

        // Iterating a copy lets entries be removed from _customSources inside the loop. A removed
        // source is faded to silence and then destroyed, or destroyed at once without the fade.
        var allCustomSources = _customSources.ToDictionary(d => d.Key, d => d.Value);
        foreach (var source in allCustomSources)
        {
            if (except != null && source.Value == except) continue;
            if (withFade) StartCoroutine(PlayFading(source.Value, true, 0f, () => onCustomSourceFadingDownEnd(source.Value)));
            else onCustomSourceFadingDownEnd(source.Value);

            _customSources.Remove(source.Key);
        }
    }

    /// <summary>
    /// Once the special source fades to 0, its clip is cleared and its volume restored to 1 for the
    /// next sound. Clearing the clip also ends a running FadeMusicWhileSound wait.
    /// </summary>
    public void FadeSound()
    {
        Action onFade = () =>
        {
            _specialSoundSource.clip = null;
            _specialSoundSource.volume = 1f;
        };

        StartCoroutine(PlayFading(_specialSoundSource, true, 0f, onFade));
    }

    private AudioClip GetAudioClip(string audioName)
    {
        string audioFilePath = GetAudioFilePath(audioName);
        // If no clip exists under Resources/Sounds, the cast gives null and the callers skip
        // playback.
        var resource = Resources.Load(audioFilePath) as AudioClip;

        return resource;
    }

    private string GetAudioFilePath(string audioName)
    {
        return "Sounds/" + audioName;
    }

    public void ButtonPressed(string soundName)
    {
        PlaySound(soundName);
    }

    #endregion

	/// <summary>
	/// These mute only the custom sources; PlaySound checks the sound setting itself, and new
	/// custom sources read it when they are created.
	/// </summary>
	internal void TurnOffSounds()
    {
        foreach(var source in _customSources)
        {
            source.Value.mute = true;
        }         
    }

    internal void TurnOnSounds()
    {
        foreach (var source in _customSources)
        {
            source.Value.mute = false;
        }    
    }
}

/// <summary>
/// A queue entry that records a sound's name and the delay it was scheduled with; PlaySound counts
/// entries by name and staggers repeats using the last delay.
/// </summary>
public class AudioColContol
{
    public AudioColContol(float d, string name)
    {
        Delay = d;
        AudioName = name;
    }

    public float Delay { get; private set; }
    public string AudioName { get; private set; }
}
