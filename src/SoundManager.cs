using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sound effects by clip name, at the sound volume setting.
/// </summary>
public class SoundManager : SingletonMono<SoundManager>
{
    public List<AudioClip> sounds = new List<AudioClip>();
    public AudioClip buttonSound;

    AudioSource source;

    void Awake()
    {
        source = GetComponent<AudioSource>();
        if (source == null)
        {
            source = gameObject.AddComponent<AudioSource>();
        }
        source.volume = SettingsManager.GetFloat("sound_volume");
    }

    /// <summary>
    /// Plays the clip of this name once; an unknown name is logged.
    /// </summary>
    public void PlaySound(string name)
    {
        AudioClip clip = sounds.Find(s => s != null && s.name == name);
        if (clip == null)
        {
            Debug.LogWarning("No sound " + name);
            return;
        }
        source.PlayOneShot(clip);
    }

    public void PlayButtonSound()
    {
        if (buttonSound != null)
        {
            source.PlayOneShot(buttonSound);
        }
    }

    public void SetVolume(float volume)
    {
        source.volume = volume;
    }
}
