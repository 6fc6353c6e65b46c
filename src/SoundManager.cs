using System;
using UnityEngine;

/// <summary>
/// Sounds and music of the game. Nothing is played here (no audio device): the manager keeps the
/// player's sound and music switches (saved in PlayerPrefs), the sound set loaded and the music
/// that would be playing.
/// </summary>
public class SoundManager : Singleton<SoundManager>
{
    private const string SOUND_ON_KEY = "SoundOn";
    private const string MUSIC_ON_KEY = "MusicOn";

    /// <summary>Name of the sound set loaded by LoadSounds.</summary>
    public string LoadedSounds { get; private set; }

    /// <summary>Music that would be playing, or null.</summary>
    public string CurrentMusic { get; private set; }

    public bool SoundOn
    {
        get { return PlayerPrefs.GetInt(SOUND_ON_KEY, 1) == 1; }
        set
        {
            PlayerPrefs.SetInt(SOUND_ON_KEY, value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    public bool MusicOn
    {
        get { return PlayerPrefs.GetInt(MUSIC_ON_KEY, 1) == 1; }
        set
        {
            PlayerPrefs.SetInt(MUSIC_ON_KEY, value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    public void LoadSounds(string soundSet)
    {
        LoadedSounds = soundSet;
    }

    public void PlaySound(string soundName, bool loop = false)
    {
    }

    public void StopSound(string soundName)
    {
    }

    public void PlayMusic(string musicName, bool loop = true, float fadeDuration = 0f)
    {
        CurrentMusic = musicName;
    }

    /// <summary>
    /// Stops the music; onStopped runs once it has faded out.
    /// </summary>
    public void StopAllMusics(float fadeDuration, Action onStopped)
    {
        CurrentMusic = null;
        if (onStopped != null)
        {
            onStopped();
        }
    }
}
