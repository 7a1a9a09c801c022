/*
 * Holds a price and shows it as text. The text component is found on the first UpdatePrice call.
 */
using UnityEngine;
using TMPro;

public class PriceController : MonoBehaviour
{
    public Color normalColor;
    public Color errorColor;
    
    private TextMeshProUGUI text;
    private int price;

    private void Awake()
    {
    }

    private void OnDestroy()
    {
    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    private void OnEnable()
    {
    }

    public int GetPrice()
    {
        return price;
    }

    public void UpdatePrice(CurrencyManager.CurrencyType type, int price)
    {
        // Found here on the first call rather than in Awake, and the same reference is reused on
        // later calls.
        if (text == null)
        {
            text = GetComponentInChildren<TextMeshProUGUI>();
        }
        this.price = price;
        text.text = price.ToString();
    }
}
