/*
 * Fills the level-up panel each time it is enabled: it shows the player's current experience level
 * and a localized reward title, and puts the level into the localized description's {0}
 * placeholder.
 */
using UnityEngine;
using TMPro;
using I2.Loc;

public class LevelUpManager : MonoBehaviour
{
    public TextMeshProUGUI levelText;
    public TextMeshProUGUI rewardTitle;
    public TextMeshProUGUI rewardDescription;

    private void OnEnable()
    {
        // currentLevel here is the level up
        int level = ExperienceManager.Instance.GetExperienceLevel().currentLevel;
        levelText.text = level.ToString();

        rewardTitle.text = ScriptLocalization.Get("LEVEL_UP_REWARD");
        string description = string.Format(ScriptLocalization.Get("LEVEL_UP_REWARD_DESCR"), level);
        rewardDescription.text = description;
    }
}
