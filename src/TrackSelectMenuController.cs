using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The track choice (TRACK_SELECT) that the time trial's track button opens: a button per level of
/// LevelManager showing its name, and a random choice. A click selects the track and goes back to
/// the menu that opened the choice.
/// </summary>
public class TrackSelectMenuController : BaseMenuController
{
    public Button levelPrefab;
    public Transform levelRoot;

    /// <summary>
    /// Lists the levels again each time the menu opens; hidden levels are left out.
    /// </summary>
    public override void Init(Action<bool> callBack, params object[] args)
    {
        foreach (Transform row in levelRoot)
        {
            Destroy(row.gameObject);
        }
        foreach (Level level in LevelManager.Instance.levels)
        {
            if (level.HiddenLevel)
            {
                continue;
            }
            Button button = Instantiate(levelPrefab, levelRoot);
            button.GetComponentInChildren<TextMeshProUGUI>(true).text = level.FriendlyName;
            Level selected = level;
            button.onClick.AddListener(() => OnLevelButton(selected));
        }
    }

    public void OnLevelButton(Level level)
    {
        LevelManager.Instance.SetSelectedLevel(level);
        OnBackButton();
    }

    public void OnRandomButton()
    {
        LevelManager.Instance.SetRandomLevel();
        OnBackButton();
    }
}
