using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One car of the game as CarManager lists it: its names and art, what unlocking it takes, its
/// driving values before and after all upgrades, how many upgrades each value has, and its skins.
/// The player's chosen skin is kept in the cloud prefs.
/// </summary>
[Serializable]
public class StoredCar
{
    /// <summary>
    /// The car's id: the economy, the server and the garage prefab ("Cars_garage/&lt;prefabName&gt;_garage")
    /// know it by this name.
    /// </summary>
    public string prefabName;
    /// <summary>
    /// The localization term of the car's name.
    /// </summary>
    public string carDisplayName;
    public Sprite icon;
    /// <summary>
    /// The car's shadow, a cell of the shared shadow sheet.
    /// </summary>
    public Sprite shadowSprite;
    /// <summary>
    /// The car's paint template, which the skin atlas paints a skin's colours and pattern through.
    /// </summary>
    public Texture carSkin;

    public int requiredLevel;
    /// <summary>
    /// Replaces requiredLevel when zero or more.
    /// </summary>
    public int requiredLevelNew = -1;
    /// <summary>
    /// The experience a part purchase gives.
    /// </summary>
    public int unlockXp;
    public int unlockPartPrice;

    public CarProperties.Values defaultValues = new CarProperties.Values();
    public CarProperties.Values maxValues = new CarProperties.Values();

    public int speedCount;
    public int accelerationCount;
    public int handlingCount;
    public int nitroCount;
    public int offroadCount;

    public List<CarSkinDef> Skins = new List<CarSkinDef>();

    string SkinKey
    {
        get { return "car_skin_" + prefabName; }
    }

    /// <summary>
    /// The skin at the index; null when there is none.
    /// </summary>
    public CarSkinDef GetSkin(int index)
    {
        return index >= 0 && index < Skins.Count ? Skins[index] : null;
    }

    /// <summary>
    /// The index of the skin with this unique ID; -1 when the car has none.
    /// </summary>
    public int GetSkinId(string uniqueID)
    {
        return Skins.FindIndex(skin => skin.uniqueID == uniqueID);
    }

    /// <summary>
    /// The index of the player's chosen skin; the first skin until one is chosen.
    /// </summary>
    public int GetSelectedSkinIndex()
    {
        return CloudPlayerPrefs.Instance.GetInt(SkinKey, 0);
    }

    public CarSkinDef GetSelectedSkin()
    {
        return GetSkin(GetSelectedSkinIndex());
    }

    /// <summary>
    /// Makes the skin at the index the player's choice.
    /// </summary>
    public void SetSkin(int index)
    {
        CloudPlayerPrefs.Instance.SetInt(SkinKey, index);
    }
}
