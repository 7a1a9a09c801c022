using System;
using UnityEngine;

/// <summary>
/// One track scene as listed in LevelManager: its scene, names and pictures, and the flags that
/// keep it out of the lists (disabled, hidden, locked, personal).
/// </summary>
[Serializable]
public class Level
{
    public string SceneName;
    public string FriendlyName;
    public string Country;
    /// <summary>
    /// The localization term of the track's name.
    /// </summary>
    public string levelID;
    public Sprite Sprite;
    public Sprite NationalFlag;

    public bool Disable;
    public bool HiddenLevel;
    public bool LockedLevel;
    public bool PersonalLevel;
}
