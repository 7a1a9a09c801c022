/*
 * Maps currency types to sprites and reads the player's balance for each type, exposing the first
 * instance that wakes through the static Instance.
 */
using UnityEngine;

public class CurrencyManager : MonoBehaviour 
{
    public Sprite goldIcon;
    public Sprite diamondIcon;
    public Sprite keyIcon;

	public Sprite goldSprite;
    public Sprite diamondSprite;

    public static CurrencyManager Instance { get; private set; }

    private void Awake()
    {
        // A later copy leaves Instance pointing at the first one and stays alive itself.
        if (Instance == null) Instance = this;
    }

    public Sprite GetCurrencySprite(CurrencyType type)
    {
        // Every type except HARD, KEY and REAL included, gets the gold sprite.
        return type == CurrencyType.HARD ? diamondSprite : goldSprite;
    }

    public Sprite GetCurrencyIcon(CurrencyType type)
    {
        if (type == CurrencyType.HARD)
            return diamondIcon;
        if (type == CurrencyType.KEY)
            return keyIcon;

        return goldIcon;
    }

    public bool CanPurchase(CurrencyType type, int cost)
    {
        return GetCurrencyAmount(type) >= cost;
    }

    public int GetCurrencyAmount(CurrencyType type)
    {
        switch (type)
        {
            case CurrencyType.HARD:
                return EconomyHelper.Diamonds;
            case CurrencyType.SOFT:
                return EconomyHelper.Coins;
            default:
                // REAL and KEY report zero, so CanPurchase passes for them only when the cost is
                // zero or less.
                return 0;
        }
    }

	public enum CurrencyType
	{
		SOFT,
		HARD,
		REAL,
		KEY
	}
}
