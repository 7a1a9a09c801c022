/*
 * Flies the camera through a list of runs at scene start, each pairing a spline for position with
 * a spline for the look target. Awake places the camera above the network zone. When the inspector
 * list is empty or its first entry lacks a spline, Awake builds runs from child splines under
 * SceneReferences.CameraSplines. LateUpdate skips two frames, then samples both splines of the
 * current run at timer/time and steps to the next run when time is used up. After the last run, or
 * on a mouse click, End restores the field of view, disables the component and raises
 * OnIntroComplete.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CameraPathController : MonoBehaviour {

    [Serializable]
    public class CameraPathDef
    {
        public Spline moveSpline;
        public Spline lookSpline;
        /// <summary>
        /// Seconds this run lasts. LateUpdate divides the timer by it to get the spline parameter.
        /// </summary>
        public float time = 3;
    }

    /// <summary>
    /// Raised from End. The enabled check there keeps a second End call from raising it again.
    /// </summary>
    public static event Action OnIntroComplete;

    public static CameraPathController Instance;

    public List<CameraPathDef> cameraRuns = new List<CameraPathDef>();

    private float timer = 0;
    private int currentRun = 0;
    /// <summary>
    /// Field of view captured before the temporary 120 is set. It is restored on the second
    /// LateUpdate frame and again in End.
    /// </summary>
    private float FOV;

    /// <summary>
    /// Number of LateUpdate frames counted before the first run is positioned.
    /// </summary>
    const int initFrameCount = 2;
    int initFrames = 0;

    public void InitSplines()
    {

        FOV = Camera.main.fieldOfView;
        
        //position camera
        Vector3 pos = SceneReferences.Instance.NetworkZone.position;
        pos.y = SceneReferences.Instance.GetSpawnPosition(0).y;
        // Puts the camera above the zone at spawn 0's height plus 0.9 of the far clip distance,
        // looking down. For example, far clip 1000 and spawn y 5 give height 905.
        transform.position = pos + Vector3.up * Camera.main.farClipPlane * 0.9f;
        transform.LookAt(SceneReferences.Instance.NetworkZone.position);

        if (cameraRuns.Count == 0 ||
            cameraRuns[0].moveSpline == null ||
            cameraRuns[0].lookSpline == null)
        {

            // This wide view lasts only until the second LateUpdate frame, which restores FOV.
            Camera.main.fieldOfView = 120;

            cameraRuns.Clear();

            //retrieve splines
            foreach (Transform t in SceneReferences.Instance.CameraSplines)
            {
                try
                {
                    
                    // Each entry needs at least two children with a Spline. The first is the look
                    // spline if its name contains "look" in any case; otherwise the second is.
                    Spline spline = t.GetChild(0).GetComponent<Spline>();
                    Spline spline2 = t.GetChild(1).GetComponent<Spline>();

                    CameraPathDef camDef = new CameraPathDef();
                    camDef.time = 3;

                    if (spline.name.ToLower().Contains("look"))
                    {
                        camDef.lookSpline = spline;
                        camDef.moveSpline = spline2;
                    }
                    else
                    {
                        camDef.lookSpline = spline2;
                        camDef.moveSpline = spline;
                    }

                    cameraRuns.Add(camDef);

                }
                catch (Exception e)
                {
                    // A missing child or Spline throws here, and Clear drops every run added so
                    // far. Later entries can still add runs, and if none remain, LateUpdate ends
                    // the intro at once.
                    Debug.LogException(e);
                    Debug.LogError("Camera runs not set up correctly");
                    cameraRuns.Clear();
                }

            }
        }

    }

	// Use this for initialization
	void Awake()
    {
        Instance = this;
        InitSplines();
        
	}


    void End()
    {
        // The enabled check makes End run its body only once, whether a click or the last run
        // triggers it first.
        if (enabled)
        {
            Camera.main.fieldOfView = FOV;
            enabled = false;
            if (OnIntroComplete != null)
            {
                OnIntroComplete();
            }
        }
    }

    void LateUpdate()
    {
        if (enabled)
        {
            // With no runs there is nothing to fly through, so the intro ends at once.
            if (cameraRuns.Count == 0)
            {
                End();
                return;
            }

            // On the first frame this returns. On the second it sets the start pose, restores FOV
            // and goes on to advance the timer in the same frame.
            if (initFrames < initFrameCount)
            {
                initFrames++;
                if (initFrames >= initFrameCount)
                {
                    SetStartPosition();
                    Camera.main.fieldOfView = FOV;
                }
                else
                {
                    return;
                }
            }

            timer += Time.deltaTime;

            // Any overshoot is dropped, not carried. With time 3 and timer 3.02, the next run
            // starts from 0.
            if (timer >= cameraRuns[currentRun].time)
            {
                timer = 0;
                currentRun++;
                if (currentRun >= cameraRuns.Count)
                {
                    End();
                }
                else
                {
                    SetStartPosition();
                }

            }

            // End may have disabled the component just above, leaving currentRun equal to Count.
            // This check keeps the index inside the list.
            if (enabled)
            {
                // With time 3 and timer 1.5 both splines are sampled at 0.5. Clamp01 keeps the
                // parameter within 0 to 1.
                Vector3 pos = cameraRuns[currentRun].moveSpline.GetPoint(Mathf.Clamp01(timer / cameraRuns[currentRun].time), false).pos;
                Vector3 lookAt = cameraRuns[currentRun].lookSpline.GetPoint(Mathf.Clamp01(timer / cameraRuns[currentRun].time), false).pos;

                transform.position = pos;
                transform.rotation = Quaternion.LookRotation(lookAt - pos);
            }
        }
    }

    /// <summary>
    /// Uses point index 0 of both splines as the pose at the start of the current run.
    /// </summary>
    void SetStartPosition()
    {
        Vector3 pos = cameraRuns[currentRun].moveSpline.GetPointWithIndex(0, false).pos; 
        Vector3 lookAt = cameraRuns[currentRun].lookSpline.GetPointWithIndex(0, false).pos;

        transform.position = pos;
        transform.rotation = Quaternion.LookRotation(lookAt - pos);
        transform.position = pos;
        transform.rotation = Quaternion.LookRotation(lookAt - pos);
    }

    void Update()
    {
        // A click ends the intro at any time, including during the two skipped frames.
        if (Input.GetMouseButtonDown(0))
        {
            End();
        }
    }
}
