/*
 * Bridges Unity to a Java share library through an AndroidJavaObject, kept in a single component
 * instance. Initialize finds or creates a GameObject named "LoginUtil" and adds this component.
 * Its Awake then registers the first instance, builds the Java object in Init and keeps the
 * GameObject across scene loads. The installed-app checks call static Java methods with no
 * arguments. The share methods pass the Android activity first, then their own arguments in the
 * same order. Init must have run before any of these calls.
 */
using UnityEngine;

/// <summary>
/// Component wrapping the native share library. Every share call forwards the activity held by
/// PriviFenSDKUtils.SingletonHolder.
/// </summary>
public class CMPShareUtils : MonoBehaviour{

    /// <summary>
    /// Set only by the first Awake. A later copy of the component leaves it unchanged and never
    /// gets a Java object of its own.
    /// </summary>
    public static volatile CMPShareUtils Instance = null;
    private static GameObject s_gameobject=null;
    /// <summary>
    /// Null until Init runs, so calling any check or share method on an instance that skipped Init
    /// throws NullReferenceException.
    /// </summary>
    private AndroidJavaObject _AndroidObject;
    // Use this for initialization
    void Awake()
    {

        // Only the first component registers. A second one added to any object does nothing here,
        // so its _AndroidObject stays null.
        if (CMPShareUtils.Instance==null)
        {
            CMPShareUtils.Instance = this;
            Init();
            // Keeps the GameObject across scene loads so that Instance does not end up pointing at
            // a destroyed component.
            DontDestroyOnLoad(this.gameObject);
        }

    }

    /// <summary>
    /// Does nothing once an instance exists. GameObject.Find only returns active objects, and a new
    /// GameObject is active, so AddComponent runs Awake at once and Instance is set before this
    /// method returns.
    /// </summary>
    public static void Initialize()
    {
        if (CMPShareUtils.Instance == null)
        {
            Debug.Log("Initialize PriviFenShare");
            GameObject loginUtilObject = GameObject.Find("LoginUtil");
            if(loginUtilObject == null)
            {
                loginUtilObject = new GameObject("LoginUtil");
            }
            if (loginUtilObject != null)
            {
                loginUtilObject.AddComponent<CMPShareUtils>();
            }
        }
    }

    public void Init()
    {
        Debug.Log("CMPShareUtils.Init()");
        // CallStatic on an AndroidJavaObject calls static methods of its class, so this instance
        // serves only as a handle to that class.
        _AndroidObject = new AndroidJavaObject("com.privifen.share.CMPShareUtils");
    }

    //判断是否安装Messenger
    public bool IsMessengerInstalled()
    {
        // Unlike the share methods, the installed checks pass no activity, only the method name.
        return _AndroidObject.CallStatic<bool>("isMessengerInstalled");
    }

    //判断是否安装FaceBook
    public bool IsFacebookInstalled()
    {
        return _AndroidObject.CallStatic<bool>("isFacebookInstalled");
    }

    //判断是否安装Twitter
    public bool IsTwitterInstalled()
    {
        return _AndroidObject.CallStatic<bool>("isTwitterInstalled");
    }

    //判断是否安装微信
    public bool IsWechatInstalled()
    {
        return _AndroidObject.CallStatic<bool>("isWechatInstalled");
    }

    //判断是否安装QQ
    public bool IsQQInstalled()
    {
        return _AndroidObject.CallStatic<bool>("isQQInstalled");
    }

    //判断是否安装新浪微博
    public bool IsSinaWeiboInstalled()
    {
        return _AndroidObject.CallStatic<bool>("isSinaWeiboInstalled");
    }



    //FaceBook分享
    //分享网页链接到FaceBook的时间线
    public void ShareWebPageUrlToFacebookTimeLine(int sceneType, string webPageUrl, string title, string description, string imageUrl)
    {
        // The Java side matches arguments by position. Reordering the C# parameters silently
        // changes which value reaches each Java parameter.
        _AndroidObject.CallStatic("shareWebPageUrlToFacebookTimeLine",PriviFenSDKUtils.SingletonHolder.instance_context, sceneType, webPageUrl, title, description, imageUrl);
    }

    //分享图片到FaceBook的时间线
    //参数imagePath是需要分享到FaceBook的图片路径(传入的形式要求是"/storage/emulated/0/avatar.jpg"这样的形式)
    public void ShareImageToFacebookTimeLine(int sceneType, string imagePath)
    {
        _AndroidObject.CallStatic("shareImageToFacebookTimeLine", PriviFenSDKUtils.SingletonHolder.instance_context, sceneType, imagePath);
    }
    /// <summary>
    /// Sends fixed strings with sceneType 0 and an empty image URL to the Messenger web-page share.
    /// The caller supplies nothing.
    /// </summary>
    public void share()
    {        
        ShareWebPageUrlToFacebookMessenger(0,"www.baidu.com","aaaaa","aaaaaa",string.Empty);
    }

    //Messenger分享
    //分享网页链接到Messenger
    public void ShareWebPageUrlToFacebookMessenger(int sceneType, string webPageUrl, string title, string description, string imageUrl)
    {   
        _AndroidObject.CallStatic("shareWebPageUrlToFacebookMessenger", PriviFenSDKUtils.SingletonHolder.instance_context, sceneType, webPageUrl, title, description, imageUrl);
    }

    //分享图片到Messenger
    //参数imagePath是需要分享到FaceBook的图片路径(传入的形式要求是"/storage/emulated/0/avatar.jpg"这样的形式)
    public void ShareImageToFacebookMessenger(int sceneType, string imagePath)
    {
        _AndroidObject.CallStatic("shareImageToFacebookMessenger", PriviFenSDKUtils.SingletonHolder.instance_context, sceneType, imagePath);
    }

    //Twitter分享
    //分享图片到Twitter
    public void ShareToTwitter(int sceneType, string description, string targetUrl, string imgPath)
    {
        // Order is description, then target URL, then image path. This differs from the Facebook
        // methods, where the URL comes before title and description.
        _AndroidObject.CallStatic("shareToTwitter",PriviFenSDKUtils.SingletonHolder.instance_context, sceneType, description, targetUrl, imgPath);
    }

    //微信分享
    //分享文本到微信
    public void ShareTextToWechat(int sceneType, string text, int targetScene)
    {
        _AndroidObject.CallStatic("shareTextToWechat",PriviFenSDKUtils.SingletonHolder.instance_context, sceneType, text, targetScene);
    }

    //分享图片到微信
    public void ShareImageToWechat(int sceneType, string imagePath, int targetScene)
    {
        _AndroidObject.CallStatic("shareImageToWechat", PriviFenSDKUtils.SingletonHolder.instance_context, sceneType, imagePath, targetScene);
    }

    //分享Webpage到微信
    public void ShareWebPageUrlToWechat(int sceneType, string title, string description, string webPageUrl, string thumbImagePath, int targetScene)
    {
        // Order is title, description, URL, thumbnail path and then targetScene. The Sina Weibo
        // web-page share below uses the same order.
        _AndroidObject.CallStatic("shareWebPageUrlToWechat", PriviFenSDKUtils.SingletonHolder.instance_context, sceneType, title, description, webPageUrl, thumbImagePath, targetScene);
    }

    //QQ分享
    //分享文本到QQ
    public void ShareTextToQQ(int sceneType, string text, int targetScene)
    {
        // The QQ text share fixes the app name here, while the QQ image and web-page shares take
        // it from the caller.
        string appName = "arrow.io";
        // appName is inserted between sceneType and text, so this Java call has one more argument
        // than the C# method.
        _AndroidObject.CallStatic("shareTextToQQ",PriviFenSDKUtils.SingletonHolder.instance_context, sceneType, appName, text, targetScene);
    }

    //分享图片到QQ
    public void ShareImageToQQ(int sceneType, string appName, string localImagePath, int targetScene)
    {
        _AndroidObject.CallStatic("shareImageToQQ", PriviFenSDKUtils.SingletonHolder.instance_context, sceneType, appName, localImagePath, targetScene);
    }

    //分享Webpage到QQ
    public void ShareWebPageUrlToQQ(int sceneType, string appName, string title, string summary, string imageUrl, string targetUrl, int targetScene)
    {
        // imageUrl comes before targetUrl here, the reverse of the Facebook and Messenger web-page
        // shares.
        _AndroidObject.CallStatic("shareWebPageUrlToQQ", PriviFenSDKUtils.SingletonHolder.instance_context, sceneType, appName, title, summary, imageUrl, targetUrl, targetScene);
    }

    //新浪微博分享
    //分享文本到新浪微博
    public void ShareTextToSinaWeibo(int sceneType, string text, int targetScene)
    {
        _AndroidObject.CallStatic("shareTextToSinaWeibo", PriviFenSDKUtils.SingletonHolder.instance_context, sceneType, text, targetScene);
    }

    //分享图片到新浪微博
    public void ShareImageToSinaWeibo(int sceneType, string imagePath, int targetScene)
    {
        _AndroidObject.CallStatic("shareImageToSinaWeibo", PriviFenSDKUtils.SingletonHolder.instance_context, sceneType, imagePath, targetScene);
    }

    //分享Webpage到新浪微博
    public void ShareWebPageUrlToSinaWeibo(int sceneType, string title, string description, string webPageUrl, string thumbImagePath, int targetScene)
    {
        _AndroidObject.CallStatic("shareWebPageUrlToSinaWeibo", PriviFenSDKUtils.SingletonHolder.instance_context, sceneType, title, description, webPageUrl, thumbImagePath, targetScene);
    }

    //系统分享
    //分享图片
    public void ShareToSystem(int sceneType, string msg, string imgPath)
    {
        // Reading SingletonHolder here runs its static constructor on first use, so this log shows
        // whether the activity lookup returned an object.
        Debug.Log("PriviFenSDKUtils.SingletonHolder.instance_context!=null    " + (PriviFenSDKUtils.SingletonHolder.instance_context != null));
        _AndroidObject.CallStatic("shareToSystem", PriviFenSDKUtils.SingletonHolder.instance_context, sceneType, msg, imgPath);
    }
    
    /// <summary>
    /// Only writes the received string to the log. It does not change any state or return anything.
    /// </summary>
    public void shareCallBack(string result){
        Debug.Log("shareCallBack"+result);
    }

}
