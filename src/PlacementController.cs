/*
 * Shows the trophy for a finishing place and keeps it animated: each frame the trophy root sways
 * while the background light spins at 40 degrees per second. ShowTrophy hides every trophy, then
 * shows either the time-trial trophy or the one for the given place.
 */
using UnityEngine;

using System.Collections.Generic;
using TMPro;

public class PlacementController : MonoBehaviour
{
	public TextMeshProUGUI placement;
	public Transform trophyBG;
	public Transform trophyRoot;
	public Transform timeTrialTrophy;
	public List<Transform> trophies = new List<Transform> ();

	Vector3 rotate = new Vector3(0,0,40);

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Sine waves with different phases give swings of up to 3, 35 and 2 degrees on x, y and z.
		Vector3 to = new Vector3 (Mathf.Sin (Time.time + 0.3f) * 3, Mathf.Sin (Time.time) * 35, Mathf.Sin (Time.time + 0.6f) * 2);
		trophyRoot.localRotation = Quaternion.Euler (to);

		//背后光效
		trophyBG.Rotate (rotate * Time.deltaTime);
	}

	public void ShowTrophy(int placement)
	{

		for (int i = 0; i < trophies.Count; i++) {
			trophies [i].gameObject.SetActive (false);
		}

		timeTrialTrophy.gameObject.SetActive (false);
		if (GameManager.Instance.Settings.raceType == GameManager.RaceType.TIMETRIAL) {
			timeTrialTrophy.gameObject.SetActive (true);
		} else {
			// Place 1 picks trophies[0], and places past the end clamp to the last, so place 5
			// with three trophies shows trophies[2]. The list must not be empty outside time
			// trials.
			int idx = Mathf.Clamp (placement-1, 0, trophies.Count - 1);
			trophies [idx].gameObject.SetActive (true);
		}


	}
}
