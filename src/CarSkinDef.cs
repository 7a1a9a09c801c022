using System;
using UnityEngine;

/// <summary>
/// One paint job of a car: its colours and pattern, its name and price, and the category that
/// decides where it is listed and how it is bought.
/// </summary>
[Serializable]
public class CarSkinDef
{
    public enum SkinCategory
    {
        /// <summary>
        /// Owned without buying.
        /// </summary>
        FREE,
        COMMON,
        /// <summary>
        /// Bought with diamonds.
        /// </summary>
        RARE,
        /// <summary>
        /// Only won through the pay activity.
        /// </summary>
        PAY,
        /// <summary>
        /// Only won through the football event.
        /// </summary>
        FOOTBALL,
    }

    /// <summary>
    /// The skin's id in the economy, unique over all cars.
    /// </summary>
    public string uniqueID;
    public string friendlyName;
    public int price;
    public SkinCategory category;
    public Color baseColor;
    public Sprite patternSprite;
    public Color patternColor;

    /// <summary>
    /// The car that owns the skin, set by the paint screen.
    /// </summary>
    [NonSerialized]
    public StoredCar car;
}
