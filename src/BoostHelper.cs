/*
 * Draws the player car's boost as three bar segments, each holding a third of the boost, and shows
 * the boost objects only while the first segment is full and the car is not boosting.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class BoostHelper : MonoBehaviour
{

    public Image bar1;
    public Image bar2;
    public Image bar3;

    public GameObject bar1Ready;
    public GameObject bar2Ready;
    public GameObject bar3Ready;

    public List<GameObject> boostObjects = new List<GameObject>();

    float oldValue = -1;
    bool oldBoosting;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // The bar shows the player's car's boost.
        if (GameManager.Instance != null && GameManager.Instance.PlayerCar != null)
        {
            SetValue(GameManager.Instance.PlayerCar.boost, GameManager.Instance.PlayerCar.boosting);
        }
    }

    public void SetValue(float value, bool boosting)
    {
        // Skips redrawing when nothing changed; oldValue starts at -1, so the first call always
        // draws.
        if (Mathf.Abs(oldValue - value) < 0.00001f && oldBoosting == boosting) return;
        oldValue = value;
        oldBoosting = boosting;
        // For example, value 0.5 gives 1.5, so bar1 is 1, bar2 is 0.5 and bar3 is 0; value 1 fills
        // all three.
        float bar1Value = Mathf.Clamp01(value * 3);
        float bar2Value = Mathf.Clamp01(value * 3 - bar1Value);
        float bar3Value = Mathf.Clamp01(value * 3 - bar1Value - bar2Value);

        bar1.fillAmount = bar1Value;
        bar2.fillAmount = bar2Value;
        bar3.fillAmount = bar3Value;


        bar1Ready.SetActive(bar1Value >= 1);
        bar2Ready.SetActive(bar2Value >= 1);
        bar3Ready.SetActive(bar3Value >= 1);

        bool boostAble = (bar1Value >= 1);
        for (int i = 0; i < boostObjects.Count; i++)
        {
            boostObjects[i].SetActive((boostAble && !boosting));
        }
    }
}
