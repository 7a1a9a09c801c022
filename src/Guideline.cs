/*
 * Draws a guide line along the default spline on early career cup tracks and shortens it as the
 * player advances. Start either builds the line through InitLine or disables the object, and
 * Update then trims the point count each frame from the car's lastSplineIndex.
 */
using UnityEngine;

public class Guideline : MonoBehaviour {

    public LineRenderer raceLine;
    private int iDotCount ;
    public int iCancleDotNum = 2;


	// Use this for initialization
	void Start ()
    {
        bool bShow = false;
        if (null != GameManager.currentCupTrack)
        {
            CupDef currentCareerCup = LevelManager.Instance.careerCup;

            int showPos = 0;
            // The loop keeps the showPosition entry whose index equals the track ID. With no match
            // showPos stays 0, so the line is shown.
            for (int i = 0; i < currentCareerCup.tracks.Count; i++)
            {
                if ( GameManager.currentCupTrack.GetTrackID() == i)
                {
                    showPos = currentCareerCup.showPosition[i];
                }
            }
            if (showPos < 3)
                bShow = true;
        }

        if (bShow)
        {
            InitLine();
        }
        else
        {
            gameObject.SetActive(false);       
        }		
	}

    public void InitLine()
    {
        Spline spline = SceneReferences.Instance.DefaultSpline;
        float delta = 1.0f / spline.RealPoints.Count;
        int index = spline.RealPoints.Count;

        raceLine.numPositions = index;
        iDotCount = index;

        index = spline.RealPoints.Count - 1;
        // Float steps can produce one sample more than the point count, and the index guard drops
        // it. Points are stored in reverse, so index 0 holds the last sample near t = 1.
        for (float t = 0; t <= 1; t += delta)
        {
            Vector3 pt = spline.GetPoint(t, false).pos;
            if (index < 0)
                continue;

            raceLine.SetPosition(index, pt);
            index--;

        }
    }

	// Update is called once per frame
	void Update ()
    {
        // Lowering the count drops the highest indices, which are the points nearest the start.
        // With 100 dots, lastSplineIndex 30 and iCancleDotNum 2, 68 points remain. A result that
        // is not positive leaves the count unchanged.
        int iDotNum = iDotCount - MyPlayer.Me.Car.lastSplineIndex;
        if (iDotNum - iCancleDotNum > 0)
            raceLine.numPositions = iDotNum - iCancleDotNum;

	}
}
