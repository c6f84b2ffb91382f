using System;
using UnityEngine;

/// <summary>
/// Plays the sound effects and the music. The "sound" and "music" switches are kept in PlayerPrefs
/// (on by default) and announce each change through their event.
/// </summary>
public class AudioController : Singleton<AudioController>
{
    public AudioSource musicSource;
    public AudioSource soundSource;
    /// <summary>
    /// One clip for each SoundType, in the enum's order.
    /// </summary>
    public AudioClip[] sounds;

    public event Action OnSounsStateChanged;
    public event Action OnMusicStateChanged;

    void Start()
    {
        if (GetOn("music"))
        {
            musicSource.Play();
        }
    }

    public bool GetOn(string key)
    {
        return PlayerPrefs.GetInt(key, 1) > 0;
    }

    /// <summary>
    /// With ignoreSoundOff the sound plays even while sounds are off, as the sound switch's own
    /// click does.
    /// </summary>
    public void PlaySound(SoundType sound, bool ignoreSoundOff = false)
    {
        if (GetOn("sound") || ignoreSoundOff)
        {
            soundSource.PlayOneShot(sounds[(int)sound]);
        }
    }

    public void PauseMusic()
    {
        musicSource.Pause();
    }

    public void ResumeMusic()
    {
        if (GetOn("music"))
        {
            musicSource.UnPause();
        }
    }

    public void OnOffSound(bool on)
    {
        PlayerPrefs.SetInt("sound", on ? 1 : 0);
        if (OnSounsStateChanged != null)
        {
            OnSounsStateChanged();
        }
    }

    public void OnOffMusic(bool on)
    {
        PlayerPrefs.SetInt("music", on ? 1 : 0);
        if (on)
        {
            musicSource.Play();
        }
        else
        {
            musicSource.Stop();
        }
        if (OnMusicStateChanged != null)
        {
            OnMusicStateChanged();
        }
    }
}
