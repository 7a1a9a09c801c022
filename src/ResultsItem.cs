/*
 * Presents one player's row in the results list, with its fields and text filled by ResultsScreen.
 * Rows of other players subscribe in Start to the static report and friend toggle events of
 * ResultsScreen and ResultsScreenMulti and to Report.OnReported, and unsubscribe in OnDestroy.
 * ShowRandomTime either prints the final time, or keeps the whole part and runs a coroutine that
 * redraws random fraction digits until StopRandomTime.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using U2Social;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ResultsItem : MonoBehaviour
{
    public int placementIndex;
    public TextMeshProUGUI Placement;
    public Text Username;
    public int UserID;
    public GameObject rankRoot;
    public TextMeshProUGUI Rank, RankAdd, Time;
    public List<Graphic> bg = new List<Graphic>();
    public Image carIcon;
    public Image Icon;
    public Image starIcon;
    public GameObject hightLight;
    public GameObject  reportRoot;
    public Button report;
    public GameObject friendRoot;
    public Button addFriend;
    public GameObject  myFriend;
    bool isMyFriend = false;

    private string _baseTime = string.Empty;
    float _normalTime = 0f;
    bool _onGetResult = false;

    /// <summary>
    /// Compared against the local player's ID. ResultsScreen assigns UserID right after
    /// instantiating the row, before Start runs.
    /// </summary>
    private bool isMe
    {
        get { return UserID == MyPlayer.Me.ID; }
    }

    void Start()
    {
        
        // Only other players' rows listen to the report and friend toggles, so the local player's
        // row ignores them.
        if (!isMe)
        {
            ResultsScreen.OnShowReportRoot += OnShowReportRoot;
            ResultsScreen.OnShowFriendRoot += OnShowFriendRoot;
            ResultsScreenMulti.OnShowReportRoot += OnShowReportRoot;
            ResultsScreenMulti.OnShowFriendRoot += OnShowFriendRoot;
            Report.OnReported += OnReported;
            OnShowFriendRoot(GameManager.GlobalSettings.IsMultiplayer);
            if (GameManager.GlobalSettings.IsMultiplayer)
            {
                // A known friend gets the friend marker; anyone else gets the add-friend button
                // through OnShowAddFriend.
                isMyFriend =  SocialFriend.Instance.IsMyFriend(UserID);
                if (isMyFriend)
                {
                    myFriend.SetActive(isMyFriend);
                }
                else
                {
                    OnShowAddFriend();
                }    
            }
        
        }
    }
//随机时间
    //这是我的思路，先根据以前的真实成绩显示一个xx:xx后面是小数部分，小数部分随机在一定范围内变化
    public void ShowRandomTime(float TotalTime, bool random)
    {
        // For a formatted time such as 1:23.45, the split keeps 1:23. as _baseTime, and the
        // coroutine supplies the two digits after it.
        _normalTime = TotalTime;
        if (!random)
        {
            Time.text = TotalTime.HumanTime(true, false);
        }
        else
        {
            string strTime = TotalTime.HumanTime(true, false);
            string[] parts = strTime.Split('.');
            _baseTime = parts[0] + ".";

            StopCoroutine(ShowTimeRandomShow());
            StartCoroutine(ShowTimeRandomShow());
        }
    }

    /// <summary>
    /// Each pass waits 0.025 seconds, then writes a text and starts a fresh copy of itself. While
    /// the race timer is still below this row's time it shows a synchronizing message; after that
    /// it shows random digits from 00 to 99. The loop ends when _onGetResult is set, or when the
    /// object is inactive at the start of a pass.
    /// </summary>
    IEnumerator ShowTimeRandomShow()
    {
        if (!gameObject.activeInHierarchy)
        {
            yield break;
        }

        if (!_onGetResult)
        {
            yield return new WaitForSeconds(0.025f);
        }

        if (!_onGetResult)
        {
            if (Race.Instance.ProcessTimer < _normalTime)
            {
                Time.text = ScriptLocalization.Get("RECULT_SYNCHRONIZE");
            }
            else
            {
                Time.text = _baseTime + Random.Range(0, 100).ToString("00");
            }
            
            StartCoroutine(ShowTimeRandomShow());
        }
    }

    /// <summary>
    /// 结束随机
    /// </summary>
    public void StopRandomTime()
    {
        // Setting the flag ends the loop at its next check and leaves the last shown text in
        // place.
        _onGetResult = true;
        
        StopCoroutine(ShowTimeRandomShow());
    }

    void OnDestroy()
    {
        if (!isMe)
        {
            ResultsScreen.OnShowReportRoot -= OnShowReportRoot;
            ResultsScreen.OnShowFriendRoot -= OnShowFriendRoot;
            ResultsScreenMulti.OnShowReportRoot -= OnShowReportRoot;
            ResultsScreenMulti.OnShowFriendRoot -= OnShowFriendRoot;
            Report.OnReported -= OnReported;
        }

        StopCoroutine(ShowTimeRandomShow());
    }

    public void OnReport()
    {
        UI.Instance.ShowReport(UserID, Username.text);
    }

    /// <summary>
    /// Every row hears each report; only the reported player's row disables its button.
    /// </summary>
    void OnReported(int id)
    {
        if (id == UserID)
        {
            report.interactable = false;
        }
    }

    void OnShowReportRoot(bool b)
    {
        reportRoot.SetActive(b);
    }
    void OnShowFriendRoot(bool b)
    {
        if (friendRoot != null)
        {
            friendRoot.SetActive(b);
        }
    }

//结算举报按钮
    void OnShowReportBtn()
    {
        if (!report.gameObject.activeSelf)
        {
             report.gameObject.SetActive(!isMe);
        }
        else
        {
             report.gameObject.SetActive(false);
        }
    }
    // 点击添加
    public void OnAddFriend()
    {
        // A true result from the submenu callback disables the add-friend button.
        SubMenuStateController.Instance.OpenSubMenu(SubMenuState.SOCIAL_NOTICE, (bool b) =>
        {
            addFriend.interactable = !b;
        }, SocialNoticeType.AddFriend, UserID);
    }

    // 显示添加按钮
    private void OnShowAddFriend()
    {
        if (addFriend == null)
        {
            return;
        }

        // Works as a toggle: a hidden button is shown, but only on another player's row, and a
        // visible one is hidden.
        if (!addFriend.gameObject.activeSelf)
        {
            addFriend.gameObject.SetActive(!isMe);
        }
        else
        {
            addFriend.gameObject.SetActive(false);
        }
    }
}
