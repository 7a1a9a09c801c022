using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Picks the value of a text setting (settingsKey) from a row of buttons, one for each value: a
/// click stores its value in the setting and raises onSelectionChanged. The button of the value
/// in force cannot be clicked.
/// </summary>
public class SelectionButtonController : MonoBehaviour
{
    /// <summary>
    /// One value and its button.
    /// </summary>
    [Serializable]
    public class Choice
    {
        public string value;
        public Button button;
    }

    public string settingsKey;
    public List<Choice> choices = new List<Choice>();

    public event Action onSelectionChanged;

    void Awake()
    {
        foreach (Choice choice in choices)
        {
            Choice picked = choice;
            picked.button.onClick.AddListener(() => Select(picked.value));
        }
    }

    void OnEnable()
    {
        UpdateButtons();
    }

    void Select(string value)
    {
        SettingsManager.Instance.Find(settingsKey).SetValue(value);
        UpdateButtons();
        if (onSelectionChanged != null)
        {
            onSelectionChanged();
        }
    }

    void UpdateButtons()
    {
        string current = SettingsManager.GetString(settingsKey);
        foreach (Choice choice in choices)
        {
            choice.button.interactable = choice.value != current;
        }
    }
}
