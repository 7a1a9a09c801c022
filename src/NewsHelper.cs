using SimpleJson;
using UnityEngine;

/// <summary>
/// Fetches the server's notice, the announcement the menus show, and remembers the last one the
/// player read, so each new notice opens the notice dialog once.
/// </summary>
public class NewsHelper : MonoBehaviour
{
    /// <summary>
    /// A notice from the server.
    /// </summary>
    public class News
    {
        public string id;
        public string content;
    }

    public static NewsHelper Instance;

    public News Notice { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Asks the server for the notice; /news is answered before login too.
    /// </summary>
    void Start()
    {
        Backend.Instance.GetNews(OnNews);
    }

    /// <summary>
    /// The reply holds the notice as {"notice": {"id", "content"}}; without one there is none.
    /// </summary>
    void OnNews(Backend.JsonResponse response)
    {
        JsonObject notice = response.success ? response.json.GetJson("notice") : null;
        if (notice != null)
        {
            Notice = new News { id = notice.GetString("id", string.Empty), content = notice.GetString("content", string.Empty) };
        }
    }

    public bool HasNoticeNewMessages()
    {
        return Notice != null && PlayerPrefs.GetString("notice_read", string.Empty) != Notice.id;
    }

    public void MarkAsReadNotice()
    {
        if (Notice != null)
        {
            PlayerPrefs.SetString("notice_read", Notice.id);
        }
    }
}
