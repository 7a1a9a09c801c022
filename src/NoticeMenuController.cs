/*
 * Shows a notice dialog with localized labels. It opens automatically when a new notice is found
 * during Update, or when the notice button is clicked. Each time it opens, it animates the content
 * window in and sizes the content area to fit the text.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class NoticeMenuController : BaseMenuController
{
    public GameObject noticeDlg;
    public Text contentText;
    public Text sureBtnText;
    public Text noticeBtnText;
    public Text noticeTitle;

    public RectTransform contentRect;
    
    void Awake()
    {
        // Labels are localized once, in Awake.
        sureBtnText.text = ScriptLocalization.Get("OK_ANNOUNCEMENT");
        noticeBtnText.text = ScriptLocalization.Get("ANNOUNCEMENT");
        noticeTitle.text = ScriptLocalization.Get("ANNOUNCEMENT");
    }

    void OnDestroy()
    {
    }

    void OnEnable()
    {
        
    }

    void OnDisable()
    {
     
    }

    public override void Update()
    {
        base.Update();

        if (null != NewsHelper.Instance && NewsHelper.Instance.HasNoticeNewMessages())
        {
            // Marking the notice read before showing it stops the next frame from reopening the
            // dialog.
            NewsHelper.Instance.MarkAsReadNotice();

            showDlg();
        }
    }

    public void onNoticeClickCallBack()
    {
        showDlg();
    }

    public void onCloseClickCallBack()
    {
        noticeDlg.SetActive(false);

        // animation
        ContentAnimation contentAnimation = contentWindow.GetComponent<ContentAnimation>();
        if (null != contentAnimation)
        {
            contentAnimation.AnimateOut(null);
        }
    }

    public void showDlg()
    {
        // animation
        ContentAnimation contentAnimation = contentWindow.GetComponent<ContentAnimation>();
        if (null != contentAnimation)
        {
            contentAnimation.AnimateIn(null);
        }

        noticeDlg.SetActive(true);

        contentText.text = NewsHelper.Instance.Notice.content;
        // preferredHeight reflects the text just assigned, so the area grows down to fit it plus
        // 50 units. For example, 300 gives an offsetMin.y of -350.
        contentRect.offsetMin = new Vector2(contentRect.offsetMin.x, -(contentText.preferredHeight + 50));
        contentText.rectTransform.offsetMin = new Vector2(25, -(contentText.preferredHeight + 50));
    }
}
