/*
 * Declares integer-backed enums for account, activity, ad, chest, control, friend, purchase,
 * report, menu, network and banner states used across the game.
 */
using System;

public enum AccountState
{
    Normal = 0,
    InUse = 1,
    InSwitched = 2,//被抢占换出
    InOverdue = 3,//过期换出
    /// <summary>
    /// With no explicit value it follows InOverdue, so it equals 4.
    /// </summary>
    Banned,
}

[Serializable]
public enum ActivityStatus
{
    /// <summary>
    /// Close is -1, so the default value 0 of this type is Open.
    /// </summary>
    Close = -1,
    Open = 0,
    CanReceive = 1,
    Finished = 2,
    Miss = 3
}

[Serializable]
public enum ActivityType
{
    None = 0,//活动无
    Pay = 1,//充值活动
    SignIn = 2,   //签到活动  
    SpecialOffer = 3,   //限时优惠
    FootBallWorldCup = 4,
}

public enum AdsInterstSource
{
    AdsInterSource_Admob = 1,
    AdsInterSource_FaceBook = 2,
    AdsInterSource_Adx = 3,
    AdsInterSource_Vungle = 4
}

public enum AdsInterstStatus
{
    AdsInterStatus_Resuest = 1,//开始请求插屏
    AdsInterStatus_Succ = 2,   //插屏加载成功
    AdsInterStatus_Fail = 3,   //插屏加载失败
    AdsInterStatus_ShowSucc = 4,//插屏展示成功
    /// <summary>
    /// Values 5 through 8 are not named, so a cast from them yields an unnamed value.
    /// </summary>
    AdsInterStatus_ShouldShow = 9, //两分展示前

}

public enum ChestItemType
{
    PART = 0,
    GOLD = 1,
    PREMIUM = 2,
    SKIN = 3
}

public enum ChestType
{
    BRONZE,
    SILVER,
    GOLD,
    WOOD,
    SPECIAL,
    NOTHING,
    SACK,
    BONUS,
}

public enum ConditionalType
{
    And,
    Or
}

public enum ControlType
{
    Touch,
    Keyboard,
    Gamepad,
    AI
}

public enum FriendButtonType
{
    None,
    Friends,
    Tegother,
    Search
}

public enum FriendInvitationType
{
    None,
    Friends,
    Team,
    Lately,
}

public enum InappType
{
    Normal = 0,
    Activity = 1,
    AE86 = 2,
}

public enum InfocType
{
    None = 0,
    PayActivity = 1,
    Connection = 2,
    DropItem =3,
    CarPart = 4,
    Economy = 5,
    Report = 6,
    Room =7,
    SignIn = 8,
    SpecialOffer = 9,
    ErrorReprot = 10 ,
    FootBallWorldCup = 11,
}

public enum IronSourceBannerPosition
{
    TOP = 1,
    BOTTOM = 2
}

public enum IronSourceBannerSize
{
    BANNER = 1,
    LARGE_BANNER = 2,
    RECTANGLE_BANNER = 3,
    [Obsolete]
    TABLET_BANNER,
    SMART_BANNER
}

[Serializable]
public enum ItemType
{
    None,
    Gold,
    Diamond,
    Car,
    CarSkin,
    CarParts,
    Key,
    Chest
}

internal enum MatchState
{
    HasSymbol = 1,
    HasMatch = 2,
    /// <summary>
    /// Equals HasSymbol | HasMatch (1 | 2 = 3), although the enum has no Flags attribute.
    /// </summary>
    HasSymbolAndMatch = 3
}

// 系统一级界面
public enum MenuState
{
    /// <summary>
    /// Members count up from 0 in order, so inserting one shifts the values of every later member.
    /// </summary>
    NONE,
    MAINMENU,           // 主界面
    SINGLE,             // TAP需求的单机控制界面
    MULTI,              // 多人连接的界面
    GARAGE,             // 单车库
    UPGRADE,            // car parts 升级
    PAINT,              // color 升级
    OPTIONS,
    TIME_TRIAL,         // 计时赛选地图界面
    SINGLE_RACE,        // 单人选地图界面
    SINGLE_RACE_OPTIONS,// 创建单人游戏选项，单人危机模式，循坏模式等
    JOIN_CREATE,        // 联机加入还是创建游戏
    CREATE_ROOM,        // 创建游戏，地图
    PROFILE,
    TOP_PLAYERS,        // 积分排行榜
    LEADERBOARDS,       // 好友排行
    TRACK_SELECT,       // 单机创建游戏，地图
    SHOP,
    RACE_SETTINGS,      // 设置游戏规则(计时赛，两分钟，抱头)
    DAILY_CHALLENGE,
    MATCHMAKING,
    CUSTOMRACE_LOBBY,   // 用户自定义lobby
    LEAGUES,
    CHEST_UPGRADES,
    MESSAGES,           // 消息
    CLAN_MENU,
    CLAN_PROFILE_MENU,
    REQUEST_MENU,
    CAREER,             // 生涯
    CAREER_PAGE,        // 特定章节关卡（生涯）
    EMPTY,              // 一个空的占位界面
    ACCOUNT_SELECT,     // 账户选择界面
    REWARDS,            // 奖励
    CAR_UNLOCK,         // 汽车解锁
    CAR_BUILD,          // 汽车升级
    SIGNIN,             // 签到
    FRIEND ,              //好友
    AD                  //广告
}

public enum NETState
{
    /// <summary>
    /// Starts at 1, so default(NETState), which is 0, matches no member.
    /// </summary>
    NET_DisConnet = 1,
    NET_Conneting = 2,
    NET_Opend = 3,
}

public enum NetWorkType
{
    /// <summary>
    /// WIFI and MobileSignals take 1 and 2.
    /// </summary>
    Unavailable = 0,
    WIFI,
    MobileSignals
}

public enum OSNotificationPermission
{
    NotDetermined = 0,
    Authorized = 1,
    Denied = 2
}

public enum ProfilePictureSize
{
    SMALL,
    LARGE
}
