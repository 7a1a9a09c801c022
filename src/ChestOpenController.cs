using UnityEngine;

/// <summary>
/// The chest opening screen. The cards it shows paint their cars through the shared skin atlas,
/// so opening it marks that the garage car must be painted again.
/// </summary>
public class ChestOpenController : MonoBehaviour
{
    /// <summary>
    /// Set when a chest has been opened since the paint screen last painted the garage car.
    /// </summary>
    public static bool chestPurkka;

    void OnEnable()
    {
        chestPurkka = true;
    }
}
