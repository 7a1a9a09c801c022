/*
 * Builds the career level list once and refreshes it on later enables. The first enable creates a
 * season bar and a season panel for each group of six slots. Each panel gets a level button per
 * track, or a coming-soon button for padding slots, and every button is kept in careerButtons in
 * slot order. A multiplayer prompt is appended at the end. Later enables only re-send track info
 * to the buttons that hold tracks.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;
using System.Collections.Generic;
using SimpleJson;
using System.Linq;
using UnityEngine.SocialPlatforms.Impl;
using System;


#pragma warning disable

public class CareerMenuController : BaseMenuController
{
	/// <summary>
	/// Shared with CareerPageMenuController, which reads this track and, when it is null, fills it
	/// with a fallback track.
	/// </summary>
	public static TrackDef careerTrack;
	public GameObject levelPrefab;
	public GameObject comingSoonPrefab;
	public Transform levelRoot;
	public GameObject seaonBarPrefab;
	public GameObject seaonPrefab;
	public GameObject careerButtonsPrefab;
	public GameObject multiplayerPromptPrefab;
	public GameObject content;
    private bool init = false;

    private List<GameObject> careerButtons = new List<GameObject>();

	void OnEnable()
	{
        if (!init)
        {
            LoadLevels();
        }
        else
        {
            UpdateLevels();
        }
	}

	void LoadLevels()
	{
        init = true;
		CupDef cup = LevelManager.Instance.careerCup;
		GameObject buttonRoot = null;

		int totalCount = cup.tracks.Count;
		// Pads the slot count up to a multiple of six so every season panel is full; 14 tracks
		// give (2 + 1) * 6 = 18 slots, which is three seasons with four coming-soon buttons.
		int roundUp = totalCount % 6 == 0 ? totalCount : (totalCount / 6 + 1) * 6;

		for (int i = 0; i < roundUp; ++i)
		{
			if (i % 6 == 0)
			{
				var careerSeasonBar = GameObject.Instantiate(seaonBarPrefab);
				//seasonbar
                CareerStats stats = careerSeasonBar.GetComponentInChildren<CareerStats>();
                if(stats != null)
                {
                    stats.setIndex(i / 6);
                }
				careerSeasonBar.transform.parent = content.transform;
				var p = careerSeasonBar.GetComponent<RectTransform>().localPosition;
                // Assigning transform.parent keeps the world placement, so the local z and scale
                // are reset afterwards to sit flat in the content.
                careerSeasonBar.GetComponent<RectTransform>().localPosition = new Vector3(p.x, p.y, 0);
                careerSeasonBar.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

				//season buttons
				var careerSeason = GameObject.Instantiate(seaonPrefab);
				// Every later button goes under this panel until the next multiple of six creates
				// a new one.
				buttonRoot = careerSeason.transform.Find("CareerButtons").gameObject;
				careerSeason.transform.parent = content.transform;
                p = careerSeason.GetComponent<RectTransform>().localPosition;
                careerSeason.GetComponent<RectTransform>().localPosition = new Vector3(p.x, p.y, 0);
                careerSeason.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
			}

			GameObject button = null;

			if (i >= cup.tracks.Count)
			{
				button = GameObject.Instantiate(comingSoonPrefab);
                button.GetComponent<CareerButton>().SetInfo(null, 0);
			}
			else
			{
                // Custom ordering
                int displayID = i;
                // Slot i shows the track whose showPosition entry equals i, and shows track i when
                // there is no match; with showPosition [2, 0, 1], slot 0 shows track 1.
                for (int x = 0; x < cup.showPosition.Count; ++x)
                {
                    if (i == cup.showPosition[x])
                    {
                        displayID = x;
                        break;
                    }
                }
				button = GameObject.Instantiate(levelPrefab);
				// The label number is the slot position plus one, not the track index.
				button.GetComponent<CareerButton>().SetInfo(cup.tracks[displayID], i + 1);
			}

			button.transform.SetParent(buttonRoot.transform, false);
			careerButtons.Add(button);
		}


		var multiplayerPrompt = GameObject.Instantiate(multiplayerPromptPrefab);
		multiplayerPrompt.transform.parent = content.transform;
		var promptRectTransform = multiplayerPrompt.GetComponent<RectTransform>();
		
		if (null != promptRectTransform)
		{
            var p = promptRectTransform.localPosition;
            promptRectTransform.localPosition = new Vector3(p.x, p.y, 0);
			promptRectTransform.localScale = Vector3.one;
		}

        var promptTrigger = multiplayerPrompt.GetComponent<Button>();

        if (null != promptTrigger)
        {
            promptTrigger.onClick.AddListener(OnMultiplayerButton);
        }
	}

	//methods
	public void UpdateLevels()
	{
        CupDef cup = LevelManager.Instance.careerCup;

        // Only track slots are refreshed; the coming-soon buttons at the end of careerButtons keep
        // their empty info. This relies on LoadLevels having filled at least tracks.Count buttons.
        for (int i = 0; i < cup.tracks.Count; ++i)
        {
            // Custom ordering
            int displayID = i;
            for (int x = 0; x < cup.showPosition.Count; ++x)
            {
                if (i == cup.showPosition[x])
                {
                    displayID = x;
                    break;
                }
            }
            careerButtons[i].GetComponent<CareerButton>().SetInfo(cup.tracks[displayID], i + 1);
        }
	}

	//public stuff
	public void OnMultiplayerButton()
	{
		MenuStateController.Instance.OpenMenu(MenuState.MULTI);
	}

	public void StartCareer()
	{
        SceneTransitionController.Instance.SceneTransitionIn(()=>
        {
            CupDef cup = LevelManager.Instance.careerCup;
            GameManager.GrandPrix(cup.tracks[0]);
        });
	}
}
