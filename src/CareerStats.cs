/*
 * Shows collected over total stars and crowns, plus an optional stage label. It counts one career
 * season when an index is set, or the whole career at the default index -1.
 */
using UnityEngine;
using TMPro;

#pragma warning disable

public class CareerStats : MonoBehaviour {

    public TextMeshProUGUI text;
    public TextMeshProUGUI crownText;
    public TextMeshProUGUI progressText;
    private int index = -1;

    void OnEnable()
    {
        int stars = index >= 0 ? LevelManager.Instance.GetCollectedStars(index) : LevelManager.Instance.GetCollectedStars();
        int totalStars = index >= 0 ? LevelManager.Instance.GetTotalStars(index) : LevelManager.Instance.GetTotalStars();
        int crowns = index >= 0 ? LevelManager.Instance.GetCollectedCrowns(index) : LevelManager.Instance.GetCollectedCrowns();
        int totalCrowns = index >= 0 ? LevelManager.Instance.GetTotalCrowns(index) : LevelManager.Instance.GetTotalCrowns();

        text.text = "<color=yellow>" + stars + "</color><size=24>/" + totalStars + "</size>";
        crownText.text = "<color=yellow>" + crowns + "</color><size=24>/" + totalCrowns + "</size>";

        if(progressText != null)
        {
            // The key is one-based: index 0 reads CAREER_STAGE1.
            progressText.text = I2.Loc.ScriptLocalization.Get("CAREER_STAGE" + (index+1));
        }
    }

    public void setIndex(int index)
    {
        this.index = index;
        // Refreshes at once, because OnEnable may already have run with the old index.
        this.OnEnable();
    }
}
