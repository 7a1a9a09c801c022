/*
 * Plays a reward fly-in for one item type. When the menu controller's reward event arrives with a
 * matching type, it spawns the coin or diamond animation prefab at the given position. Each
 * numbered icon child then gets a PosAnimation that moves it to this object's position. The first
 * icon to finish refreshes the backend and switches from the sign-in menu to the main menu if that
 * menu is open.
 */
using UnityEngine;

public class ItemFlayAni : MonoBehaviour
{
    public ItemType itemType;
    /// <summary>
    /// Set for each reward so that only the first finished icon triggers the refresh.
    /// </summary>
    bool beginAni = false;
    private Animation ItemAni;
    /// <summary>
    /// These defaults hold until setItemFlayInfo runs. Gold and Diamond each set the count to 5.
    /// </summary>
    private int iNum = 12;
    private string aniPrefabStr = "Prefabs/Animation_coin";
    private string iconStr = "coin_";
    void Start()
    {
        ItemAni = GetComponent<Animation>();
        MenuStateController.Instance.onGetRewardAni += playRewardAni;
    }
    void OnDestroy()
    {
        MenuStateController.Instance.onGetRewardAni -= playRewardAni;
    }

    public void playRewardAni(Vector3 pos, ItemType type)
    {
        if (this.itemType != type)
        {
            return;
        }
        setItemFlayInfo();
        beginAni = true;
        SoundManager.Instance.PlaySound("FLY_ANI");
        // Destroying the previous "ani" child first keeps only one effect under this object.
        Transform aniTransform = transform.Find("ani");
        if (aniTransform != null)
        {
            Destroy(aniTransform.gameObject);
        }

        GameObject gotObj = Instantiate(Resources.Load(aniPrefabStr) as GameObject);
        gotObj.name = "ani";
        gotObj.transform.parent = transform;
        gotObj.transform.localScale = new Vector3(1, 1, 1);
        gotObj.transform.position = pos;
        Animation gotAni = gotObj.GetComponent<Animation>();
        if (gotAni)
        {
            gotAni.Play();
        }
        for (int i = 0; i < iNum; i++)
        {
            // Child names are the prefix, then i+1 in two digits. For example, i=0 gives "coin_01"
            // and i=11 gives "coin_12". Missing children are skipped.
            string childName = string.Format("{0}{1:00}", iconStr, i + 1); ;
            Transform childTrans = gotObj.transform.Find(childName);
            if (childTrans != null)
            {
                PosAnimation ani = childTrans.gameObject.AddComponent<PosAnimation>();
                ani.finialPos = transform.position;
                // Later icons move for longer. Icon 1 takes 0.15 s and icon 5 takes 0.35 s, each
                // after the shared 0.25 s delay.
                ani.duration = 0.15f + i * 0.05f;
                ani.delay = 0.25f;
                ani.delayReset = true;
                // This call starts the animation. Because delayReset is true, Update calls
                // InitSetting again once 0.25 s has passed, which resets the timer, so the delay
                // runs twice. Icon 1 therefore finishes after about 0.65 s.
                ani.InitSetting();
                ani.OnAniComplete += (GameObject obj) =>
                    {
                        // Each finished icon hides itself and replays this object's own animation.
                        obj.SetActive(false);
                        ItemAni.Play();
                        if (beginAni)
                        {
                            Backend.Instance.Refresh(null);
                            beginAni = false;
                            if (MenuStateController.Instance.isOpen(MenuState.SIGNIN))
                            {
                                MenuStateController.Instance.OpenMenu(MenuState.MAINMENU);
                            }
                        }
                    };
            }
        }
    }


    public void setItemFlayInfo()
    {
        // Other item types leave the fields unchanged.
        switch (itemType)
        {
            case ItemType.Gold:
                iNum = 5;
                aniPrefabStr = "Prefabs/Animation_coin";
                iconStr = "coin_";
                break;
            case ItemType.Diamond:
                iNum = 5;
                aniPrefabStr = "Prefabs/Animation_diamond";
                iconStr = "diamond_";
                break;
            default:
                break;
        }
    }
}
