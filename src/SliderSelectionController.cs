using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A slider bound to a number setting (settingsKey): it starts at the stored value, and moving it
/// stores the new value and raises OnValueChanged with it.
/// </summary>
public class SliderSelectionController : MonoBehaviour
{
    public string settingsKey;
    public Slider slider;

    public event Action<float> OnValueChanged;

    void Awake()
    {
        slider.value = SettingsManager.GetFloat(settingsKey);
        slider.onValueChanged.AddListener(OnSlider);
    }

    void OnSlider(float value)
    {
        SettingsManager.Instance.Find(settingsKey).SetValue(value);
        if (OnValueChanged != null)
        {
            OnValueChanged(value);
        }
    }
}
