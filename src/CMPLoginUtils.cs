/*
 * Bridges to a Java login helper on Android. Initialize finds or creates a GameObject named
 * LoginUtil and adds this component. Its Awake registers the first instance as Instance, creates
 * the Java object, calls its unityInit with the context, and keeps the object across scene loads.
 * The other methods are thin wrappers over static Java calls keyed by an integer platform type,
 * and the callback methods only log the message they receive.
 */
using UnityEngine;

public class CMPLoginUtils : MonoBehaviour
{
    public static CMPLoginUtils Instance;
    /// <summary>
    /// Null until Init runs; every wrapper below throws a NullReferenceException if called before
    /// then.
    /// </summary>
    private AndroidJavaObject _AndroidObject;

    public static void Initialize()
    {
        if (Instance == null)
        {
            Debug.Log("Initialize PriviFenLogin");
            GameObject gameObject = GameObject.Find("LoginUtil");
            if (gameObject == null)
            {
                gameObject = new GameObject("LoginUtil");
            }

            if (gameObject != null)
            {
                // On an active object AddComponent runs Awake at once, so Instance is set by the
                // time Initialize returns.
                gameObject.AddComponent<CMPLoginUtils>();
            }
        }
    }

    private void Awake()
    {
        if (Instance == null)
        {
            // A second instance is neither registered nor initialised, and it is not destroyed
            // either.
            Instance = this;
            Init();
            DontDestroyOnLoad(gameObject);
        }
    }

    public void Init()
    {
        Debug.Log("CMPLoginUtils.Init()");
        _AndroidObject = new AndroidJavaObject("com.privifen.Login.CMPLoginUtils");
        _AndroidObject.CallStatic("unityInit", PriviFenSDKUtils.SingletonHolder.instance_context, "Nativeutil");
    }

    public bool HasLogin(int platformType)
    {
        return _AndroidObject.CallStatic<bool>("isLogin", platformType);
    }
    public void Login(int platformType)
    {
        _AndroidObject.CallStatic("loginIn", PriviFenSDKUtils.SingletonHolder.instance_context, platformType);
    }

    public void Logout(int platformType)
    {
        _AndroidObject.CallStatic("loginOut", platformType);
    }

    public string GetToken(int platformType)
    {
        return _AndroidObject.CallStatic<string>("getToken", platformType);
    }

    /// <summary>
    /// Returns nothing here, unlike HasLogin and GetToken, which hand back the Java result
    /// directly.
    /// </summary>
    public void GetUserInfo(int platformType)
    {
        _AndroidObject.CallStatic("reqMeInfo", platformType);
    }

    public void GetMyFriends(int platformType)
    {
        _AndroidObject.CallStatic("reqMeFriends", platformType);
    }

    public void loginSuccuessCallBack(string msg)
    {
        Debug.Log("loginSuccuessCallBack" + msg);
    }
    public void loginFailCallBack(string msg)
    {
        Debug.Log("loginFailCallBack" + msg);
    }
    public void getUserInfoSuccuessCallBack(string msg)
    {
        Debug.Log("getUserInfoSuccuessCallBack" + msg);
    }
    public void getUserInfoFailCallBack(string msg)
    {
        Debug.Log("getUserInfoFailCallBack" + msg);
    }
    public void getMyFriendsSuccessCallBack(string msg)
    {
        Debug.Log("getMyFriendsSuccessCallBack" + msg);
    }
    public void getMyFriendsFailCallBack(string msg)
    {
        Debug.Log("getMyFriendsFailCallBack" + msg);
    }
}
