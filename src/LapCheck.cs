using System;
using UnityEngine;

/// <summary>
/// Counts a car's laps and race time. The race time runs while the engine does, until the last
/// lap. A lap is done when the car crosses the start of the race line, from its end to its start,
/// having passed the checkpoint at the middle of the line on the way; a crossing that missed it
/// counts only when allowNextMissedCheckpoint is set (once).
/// </summary>
public class LapCheck : MonoBehaviour
{
    public static event Action<LapCheck> OnFinishedLap;

    public ArcadeCarController car;

    /// <summary>
    /// Laps done.
    /// </summary>
    public int CurrentLap { get; private set; }

    public float TotalTime { get; set; }

    public bool allowNextMissedCheckpoint;

    bool passedCheckpoint;
    int lastIndex = -1;

    void Awake()
    {
        car = GetComponentInParent<ArcadeCarController>();
        Race.OnResetGame += OnResetGame;
    }

    void OnDestroy()
    {
        Race.OnResetGame -= OnResetGame;
    }

    void OnResetGame()
    {
        CurrentLap = 0;
        passedCheckpoint = false;
        lastIndex = -1;
    }

    void FixedUpdate()
    {
        if (!car.engineRunning)
        {
            return;
        }
        if (CurrentLap < GameManager.Instance.Settings.LapCount)
        {
            TotalTime += Time.fixedDeltaTime;
        }

        // The checkpoint is the middle half of the line, e.g. points 25 to 75 of 100.
        int count = SceneReferences.Instance.DefaultSpline.RealPoints.Count;
        int index = car.lastSplineIndex;
        if (index >= count / 4 && index <= count * 3 / 4)
        {
            passedCheckpoint = true;
        }

        // A drop of more than half the line from one step to the next is a crossing of its start.
        if (lastIndex - index > count / 2)
        {
            if (passedCheckpoint || allowNextMissedCheckpoint)
            {
                passedCheckpoint = false;
                allowNextMissedCheckpoint = false;
                CurrentLap++;
                if (OnFinishedLap != null)
                {
                    OnFinishedLap(this);
                }
            }
            else
            {
                Debug.Log("Missed checkpoint: lap not counted for " + car.name);
            }
        }
        lastIndex = index;
    }
}
