/*
 * Maps career track indexes to the car part each track unlocks, reached through a scene singleton.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class UnlockCarPart
{
	public string carName;
    public CarManager.CarPart part;
    public Sprite sprite;
}

public class CareerPartRewardConfig : MonoBehaviour
{
	public static CareerPartRewardConfig Instance;
	public List<UnlockCarPart> parts = new List<UnlockCarPart>();

    void Awake()
    {
        // Only the first instance to wake becomes Instance.
        if(Instance == null)
        {
            Instance = this;
        }
    }

    public UnlockCarPart getUnlockPartByTrack(int trackIndex)
    {
    	// Indexes out of range, including negative ones, return null instead of throwing.
    	if(trackIndex >= parts.Count || trackIndex < 0)
    	{
    		return null;
    	}

    	return parts[trackIndex];
    }
}
