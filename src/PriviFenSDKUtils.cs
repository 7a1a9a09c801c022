/*
 * Holds a Java helper class for remote configuration values and the current Android activity for
 * other classes. Awake registers the first instance, and Init creates the Java class handle. The
 * typed getters call static Java methods with a function type, section, key and default. The named
 * accessors call those getters with FUNC_TYPE, SECTION, a fixed key and a fixed default.
 * SingletonHolder looks up the activity the first time any of its members is read. Every getter
 * needs Init to have run first.
 */
#region Using Statements
using System;
using UnityEngine;
#endregion
public class PriviFenSDKUtils: MonoBehaviour
{
    public static PriviFenSDKUtils Instance;
    /// <summary>
    /// Null until Init, so any getter called before Awake throws NullReferenceException.
    /// </summary>
    private AndroidJavaObject cloud_hepler_unity;
    private static String SECTION = "AdvertisingStrategy";
    private const int FUNC_TYPE = 2;
    /// <summary>
    /// The static constructor runs once, on first access to instance_context. The using block
    /// disposes only the UnityPlayer class handle, not the activity object read from it.
    /// </summary>
    public static class SingletonHolder
    {
        public static AndroidJavaObject instance_context;
        
        static SingletonHolder()
        {
            using(AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                instance_context  = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            }  
        }
    }
    void Awake(){
        // Only the first instance registers. Unlike CMPShareUtils, this component does not call
        // DontDestroyOnLoad.
        if(Instance == null){
            Instance = this;
            Init();
        }
    }
    void Init(){
        //sdk初始化
        Debug.Log("PriviFenSDKUtils Init()");
        // AndroidJavaClass derives from AndroidJavaObject, so it fits this field, and CallStatic
        // on it calls the class's static methods.
        cloud_hepler_unity = new AndroidJavaClass("com.privifen.internalpush.CloudHeplerProxy");
        SetUnityInit(true);
        //要拉取的云配置语言
        PullCloudConfigData("zh_cn");
    }
    public void InitPriviFenSDK()
    {
    }

    public void SetUnityInit(bool isInit){
    }
    public void PullCloudConfigData(String language){
    }

    /* sdk生命周期 活动切换*/
    void OnApplicationPause(bool isPause){
        Debug.Log("infoc______ OnApplicationPause "+isPause);
    }
    void OnApplicationQuit()
    {
        Debug.Log("infoc______ OnApplicationQuit ");
    }

	/* sdk云控接口 */
    public int getIntValue(int func_type, string section, string key, int defValue){
		// defValue is passed to Java along with the key. What comes back for a missing key is
		// decided on the Java side.
		return cloud_hepler_unity.CallStatic<int>("getIntValue", func_type, section, key, defValue);
	}

	public long getLongValue(int func_type, string section, string key, long defValue){
		return cloud_hepler_unity.CallStatic<long>("getLongValue", func_type, section, key, defValue);
	}

	public bool getBooleanValue(int func_type, string section, string key, bool defValue){
		return cloud_hepler_unity.CallStatic<bool>("getBooleanValue", func_type, section, key, defValue);
	}

	public double getDoubleValue(int func_type, string section, string key, double defValue){
		return cloud_hepler_unity.CallStatic<double>("getDoubleValue", func_type, section, key, defValue);
	}

	public string getStringValue(int func_type, string section, string key, string defValue){
		return cloud_hepler_unity.CallStatic<string>("getStringValue", func_type, section, key, defValue);
	}

     /**room展示倒计时*/
    public int getRoomPlayCountDown(){ 
        // Keys are matched as written; the other keys are lowercase, while ROOM_REFRESH_RATE below
        // is uppercase.
        return getIntValue(FUNC_TYPE, SECTION, "room_play_ready_count_down", 30);
    }

    /** 是否显示宝箱改版，只适用于有新手模式的游戏中。在EduPlugin.getIsHaveAdUneablePlayTime == true的时候调用 */
    public bool isShowBonusByVideoReady(){//一局结束后，3N1宝箱功能 bonusbox, “say hi”标题改造
        return getBooleanValue(FUNC_TYPE, SECTION, "show_bonusbox_by_video", true);
    }

     /** 缓存界面位移速率 */
    public int getCacheDisplacementRate() {
        return getIntValue(FUNC_TYPE, SECTION, "cache_displacement_rate", 1500);
    }

    /** 匹配界面刷新速率 */
    public float getRoomRefreshRate() {
        // Fetched as a double and narrowed to float, so 1.5 comes back as 1.5f.
        return
        (float)getDoubleValue(FUNC_TYPE, SECTION, "ROOM_REFRESH_RATE", 1.5);
    }

     /** 5N2宝箱弹出逻辑修改 bonusbox, 生涯弹送index */
    public int getShowBonusInCareerIndex() {//生涯弹送index        
        return getIntValue(FUNC_TYPE, SECTION, "show_bonusbox_in_career_index", 2);
    }

    
     /** 5N3宝箱双倍入口，生涯弹送index */
    public int getShowDoubleGiftIndex() {//生涯弹送index
        return getIntValue(FUNC_TYPE, SECTION, "show_double_gift_index", 3);
    }

    /** 5N3宝箱双倍入口，控制AB testA组的ab组mcc网络，0:新方案；1：老方案 */
    public int getShowDoubleGiftMCCABTest() {//生涯弹送index
        return getIntValue(FUNC_TYPE, SECTION, "show_double_gift_mcc_ab_test", 0);
    }

         /** 每日额外弹送宝箱次数  bonusbox**/
    public int getBonusTimesEveryday() {//匹配相关,每日额外弹送宝箱次数
        return getIntValue(FUNC_TYPE, SECTION, "show_bonusbox_times_everyday", 3);

    }

     /** 每日第一局在线匹配胜利后是否需要弹送宝箱及绑定手机号送宝箱 bonusbox**/
    public bool isShowBonusInFirstMatchEveryday() {
        return getBooleanValue(FUNC_TYPE, SECTION, "show_bonusbox_first_match_everyday", true);
    }

     /** 是否下载完商业广告后再给坚果宝箱 bonusbox**/
    public int getWaitCommercialAdTime(){
        return getIntValue(FUNC_TYPE, SECTION, "wait_commercial_ad_time", 10);
    }

    /**是否在appStart缓存插播广告*/
    public bool isRequestInterstitalInAppStart(){
        return getBooleanValue(FUNC_TYPE, SECTION, "request_interstitial_in_appstart", true);
    }

    /**是否选择player后中插广告(外面插无法走到native - buylife)*/
    public bool isRequestInterstitalBeforeRace(){
        return getBooleanValue(FUNC_TYPE, SECTION, "request_interstitial_in_race", true);
    }

    /**是否在一局结束后缓存插播广告*/
    public bool isRequestInterstialAtLastShowEnd(){
        return getBooleanValue(FUNC_TYPE, SECTION, "request_interstitial_in_showend", true);
    }

    /**打开匹配结算界面是否请求中插 */
    public bool isRequestInterstialInResult(){
        return getBooleanValue(FUNC_TYPE, SECTION, "request_interstitial_in_result", true);
    }

    /**广告中插间隔轮数*/
    public int getInterstialRaceInterval(){
        return getIntValue(FUNC_TYPE, SECTION, "show_interstitial_interval_race", 1);
    }

    /**广告中插时间间隔-单位秒*/
    public int getInterstialTimeInterval(){
        return getIntValue(FUNC_TYPE, SECTION, "show_interstitial_interval_time", 90);
    }

    /**打开匹配模式时以重开的方式算一次中插广告 */
    public bool isAddInterstialCountInRestart(){
        return getBooleanValue(FUNC_TYPE, SECTION, "add_interstitial_count_in_restart", true);
    }

    /**退出游戏是否算一次中插广告 */    
    public bool isAddInterstialCountInExit(){
        return getBooleanValue(FUNC_TYPE, SECTION, "add_interstitial_count_in_exit", true);
    }

    /**生涯1-2开奖弹送插播广告频率 */
    public int getShowInterstialInCareerIndex(){
        return getIntValue(FUNC_TYPE, SECTION, "show_interstitial_in_career_index", 2);
    }

    /**计算质量因子的loser赋值参数*/
    public float massOfMultiPlayer(){
        // The float literal is widened to double for the call and cast back on return. For
        // example, 0.7f becomes 0.699999988 as a double, then 0.7f again.
        return (float)getDoubleValue(FUNC_TYPE, SECTION, "massOfMultiPlayer", 0.7f);
    }

    public bool gotoIosRate()
    {
        // Always returns false and reads no configuration.
        return false;
    }
}
