/*
 * Shows the result header for the latest track: a completed or failed title, a matching background
 * colour, and up to three star or crown animations. On enable it reads the stored star count,
 * where values above 3 mean crowns.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

public class StarHeaderController : MonoBehaviour
{
    public Color completeColor;
    public Color failColor;

    public Sprite starSprite;
    public Sprite crownSprite;

    public TextMeshProUGUI title;

    public List<Graphic> bgItems = new List<Graphic>();
    public List<ResultsStarController> stars = new List<ResultsStarController>();

    void OnEnable()
    {
        SetHeader(CloudPlayerPrefs.Instance.GetInt("latest_track_stars", 0));  
    }

    public void SetHeader(int starCount)
    {
        for (int i = 0; i < stars.Count; i++)
        {
            stars[i].HideStar();
        }

        // Any count above zero counts as completed; zero or below shows the failed title and
        // colour with all stars hidden.
        if (starCount > 0)
        {
            title.text = I2.Loc.ScriptLocalization.Get("RACE_COMPLETED");
            SetBGColor(completeColor);

            string starType = string.Empty;
            int starCnt = 0;
            // Counts 4 and up switch every slot to the crown sprite and animate count minus 3, so
            // 5 plays "CROWN_1" and "CROWN_2", while 2 plays "STAR_1" and "STAR_2".
            if (starCount > 3)
            {
                starType = "CROWN_";
                starCnt = starCount - 3;
                for (int i = 0; i < stars.Count; i++)
                {
                    stars[i].SetSprite(crownSprite);
                }
            }
            else
            {
                starType = "STAR_";
                starCnt = starCount;
                for (int i = 0; i < stars.Count; i++)
                {
                    stars[i].SetSprite(starSprite);
                }
            }

            // Assumes stars has at least starCnt entries.
            for (int i = 0; i < starCnt; i++)
            {
                stars[i].StartAnimation(starType + (i + 1).ToString());
            }
        }
        else
        {
            title.text = I2.Loc.ScriptLocalization.Get("RACE_FAILED");
            SetBGColor(failColor);
        }
    }

    public void SetBGColor(Color c)
    {
        for (int i = 0; i < bgItems.Count; ++i)
        {
            bgItems[i].color = c;
        }
    }

    void Update()
    {

    }
}
