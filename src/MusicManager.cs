using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the music tracks by name, looped, at the music volume setting, and hands hearing over to
/// the race's listener while a race runs.
/// </summary>
public class MusicManager : SingletonMono<MusicManager>
{
    public List<AudioClip> tracks = new List<AudioClip>();

    AudioSource source;
    AudioListener ownListener;
    AudioListener raceListener;

    void Awake()
    {
        source = GetComponent<AudioSource>();
        if (source == null)
        {
            source = gameObject.AddComponent<AudioSource>();
        }
        source.loop = true;
        source.volume = SettingsManager.GetFloat("music_volume");
        ownListener = GetComponent<AudioListener>();
        if (ownListener == null)
        {
            ownListener = gameObject.AddComponent<AudioListener>();
        }
    }

    /// <summary>
    /// Plays the track of this name from its start, unless it is already playing; an unknown name
    /// is logged.
    /// </summary>
    public void PlayMusic(string name)
    {
        AudioClip clip = tracks.Find(t => t != null && t.name == name);
        if (clip == null)
        {
            Debug.LogWarning("No music " + name);
            return;
        }
        if (source.clip == clip && source.isPlaying)
        {
            return;
        }
        source.clip = clip;
        source.Play();
    }

    public void SetVolume(float volume)
    {
        source.volume = volume;
    }

    /// <summary>
    /// The race's listener hears instead of this one while it exists: a scene may have only one.
    /// </summary>
    public void SetAudioListenerInRace(AudioListener listener)
    {
        raceListener = listener;
        ownListener.enabled = raceListener == null;
    }

    void Update()
    {
        ownListener.enabled = raceListener == null;
    }
}
