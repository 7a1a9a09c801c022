/*
 * One leaderboard row, showing either a player or a clan with name, score and trophy icon. Data
 * holds the row's values; a sprite set through Data.SetSprite is marked dirty and shown on the
 * item's next Update, so an icon can arrive after the row is bound. SetData binds a row or hides
 * the item when given null, and OnClick forwards to the row's click action.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class TopPlayerItem : MonoBehaviour
{
    public class Data
    {
        public bool player;
        public string name;
        public string score;
        public Action onClick;
        public TopPlayerItem currentItem;
        public Sprite sprite;
        public Color bgColor;
        public Sprite clanSprite;
        /// <summary>
        /// Set by SetSprite and cleared once Update has copied the sprite onto the icon.
        /// </summary>
        public bool spriteDirty;
        public bool legendary = false;

        public void SetSprite(Sprite spr)
        {
            sprite = spr;
            spriteDirty = true;
        }
    }

    public GameObject playerIconRoot;
    public GameObject clanIconRoot;
    public Image playerIcon;
    public Image clanIconBG;
    public Image clanIcon;
    public Image trophyIcon;
    public Sprite trophySprite;
    public Sprite legendarySprite;
    public Text name;
    public TextMeshProUGUI score;
    public Action onClick;

    Data currentData;
    Sprite defaultSprite;
    void Awake()
    {
        // The icon's starting sprite is used for players with no sprite of their own.
        defaultSprite = playerIcon.sprite;
	}

	void Start ()
    {

    }
	
	// Update is called once per frame
	void Update ()
    {
	    // Changes made to the bound Data after SetData appear here, as long as the sprite is not
	    // null.
	    if (currentData != null && currentData.sprite != null && currentData.spriteDirty)
        {
            playerIcon.sprite = currentData.sprite;
            currentData.spriteDirty = false;
        }
	}

    public void SetData(Data data)
    {
        currentData = data;
        if (data == null)
        {
            // A null row hides the item and drops its click action.
            if (gameObject.activeInHierarchy)
                gameObject.SetActive(false);
            onClick = null;
            return;
        }

        if (data.player)
        {
            if (currentData.sprite != null)
            {
                playerIcon.sprite = currentData.sprite;
            }
            else
            {
                // Going through SetSprite lets Update apply the default sprite on the next frame.
                currentData.SetSprite(defaultSprite);
            }
        }
        else
        {
            clanIconBG.color = data.bgColor;
            clanIcon.sprite = data.clanSprite;
        }

        bool active = data != null;
        if (active != gameObject.activeInHierarchy)
            gameObject.SetActive(active);

        // Only one of the player and clan icon roots is shown.
        playerIconRoot.SetActive(data.player);
        clanIconRoot.SetActive(!data.player);

        name.text = data.name;
        score.text = data.score;

        if(data.legendary)
        {
            trophyIcon.sprite = legendarySprite;
        }
        else
        {
            trophyIcon.sprite = trophySprite;
        }
        onClick = data.onClick;
    }

    public void OnClick()
    {
        if (onClick != null)
        {
            onClick();
        }
    }
}
