/********************************************************************
 * 游戏设置配置数据
 * 
/********************************************************************/

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This is the root of the settings JSON that SettingReader.SetData deserializes. Field names are
/// the JSON keys.
/// </summary>
public class SettingConfigs
{
    /// <summary>
    /// 基础设置信息
    /// </summary>
    public SettingsBaseData baseData;

    /// <summary>
    /// 运行时设置
    /// </summary>
    public SettingsRuntimeData runtime;

    /// <summary>
    /// 编译时设置
    /// </summary>
    public SettingsCompileTimeData compileTime;

    /// <summary>
    /// Returns empty unless runtime and reYun are present and isEnable is true. Every platform
    /// other than Android, the editor included, gets the ios token.
    /// </summary>
    public string GetReYunAppToken()
    {
        if(this.runtime != null && this.runtime.reYun != null && this.runtime.reYun.isEnable)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return this.runtime.reYun.appToken.android;
            }
            else{
                return this.runtime.reYun.appToken.ios;
            }

        }
        return string.Empty;
    }
}


/// <summary>
/// 基础设置数据
/// </summary>
public class SettingsBaseData
{
    /// <summary>
    /// 打包游戏的bundleID(在游戏内bundleID可能会变化)
    /// </summary>
    public string bundleID = string.Empty;
    /// <summary>
    /// 渠道(每个渠道包可以定义一个渠道)
    /// 
    /// </summary>
    public string channel = string.Empty;
    /// <summary>
    /// fb相关的设置内容
    /// </summary>
    public FacebookSettingData facebookSettings;
}

/// <summary>
/// 运行时配置数据
/// </summary>
public class SettingsRuntimeData
{
    /// <summary>
    /// 是否重置SDK配置
    /// </summary>
    public bool resetSdkConfig = false;
    /// <summary>
    /// 游戏Id
    /// </summary>
    public string gameId = "YOUR_GAME_ID";
    /// <summary>
    /// 游戏key
    /// </summary>
    public string gameKey = "YOUR_GAME_KEY";
    /// <summary>
    /// IAP渠道
    /// </summary>
    public ChannelItem iapChannel;
    /// <summary>
    /// 上报渠道号
    /// </summary>
    public ChannelItem severChannel;
    /// <summary>
    /// 游戏运行环境（"sandbox"测试环境，"production"发布环境）
    /// </summary>
    public string environment = "sandbox";

    /// <summary>
    /// 友盟设置数据
    /// </summary>
    public string rumTag = string.Empty;
    /// <summary>
    /// 版本标识 白，黑，无
    /// </summary>
    public string versionFlag = string.Empty;
    /// <summary>
    /// 设置相关数据
    /// </summary>
    public ReYunSettingData reYun;
    /// <summary>
    /// 加载画面
    /// </summary>
    public string loadingImage = string.Empty;

    /// <summary>
    /// adjust 设置
    /// </summary>
    public AdjustInfo adjust;

    /// <summary>
    /// 支付设置
    /// </summary>
    public PaymentSettingData payment;

    /// <summary>
    /// U8的设置
    /// </summary>
    public U8Setting u8;
}

/// <summary>
/// 支付类的配置
/// </summary>
public class PaymentSettingData
{
    /// <summary>
    /// Each entry holds a sandbox URL and a production URL. SettingReader picks one by environment.
    /// </summary>
    public IAPSettingBaseData wechat;
    public IAPSettingBaseData alipay;

    /// <summary>
    /// 对应Vne环境的 Key
    /// </summary>
    public Dictionary<string, string> appIds;
}

/// <summary>
/// 支付Url相关基础数据
/// </summary>
public class IAPSettingBaseData
{
    /// <summary>
    /// sandbox is used only when the environment is exactly "sandbox". Any other value selects
    /// production.
    /// </summary>
    public string sandbox;
    public string production;
}

/// <summary>
/// 编译时配置数据
/// </summary>
public class SettingsCompileTimeData
{
    /// <summary>
    /// compileTime.android may be left out; SettingReader.SetUp then keeps the keystore values
    /// IxnelixSettings already holds.
    /// </summary>
    public WechatSettingData wechat;
    public AndroidSetting android;
    public IOSSetting ios;

    /// <summary>
    /// 应用程序跳转URLSchem
    /// </summary>
    public string urlscheme = string.Empty;

    /// <summary>
    /// 游戏名称
    /// </summary>
    public string displayName = string.Empty;

    /// <summary>
    ///  用","分割的图片名字 samle "Icon-512.png,Icon-354.png"
    /// </summary>
    public string icons = string.Empty;
}

/// <summary>
/// ReYun相关设置
/// </summary>
public class ReYunSettingData
{
    /// <summary>
    /// 是否启用
    /// </summary>
    public bool isEnable;

    /// <summary>
    /// This token is read by GetAppToken and by SettingConfigs.GetReYunAppToken.
    /// </summary>
    public ChannelItem appToken;
    /// <summary>
    /// 获得ReYunAppToken
    /// </summary>
    /// <returns></returns>
    public string GetAppToken()
    {
        // Unlike SettingConfigs.GetReYunAppToken, this does not check isEnable, so callers must
        // check it themselves.
        if (appToken != null)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return appToken.android;
            }
            else
            {
                return appToken.ios;
            }
            
        }
        return string.Empty;
    }
}

public class WechatSettingData
{
    /// <summary>
    /// 是否启用
    /// </summary>
    public bool isEnable = false;
    /// <summary>
    /// 微信AppID
    /// </summary>
    public string appId = "YOUR_WECHAT_APP_ID";
}

/// <summary>
/// Facebook相关设置
/// </summary>
public class FacebookSettingData
{
    /// <summary>
    /// 是都启用
    /// </summary>
    public bool isEnable = false;

    /// <summary>
    /// 启动app的插件
    /// </summary>
    public string appName = "King of Avalon";
    /// <summary>
    /// FB AppId
    /// </summary>
    public string appId = "YOUR_FACEBOOK_APP_ID";
    /// <summary>
    /// 选择的App 用在FB sdk的设置中
    /// </summary>
    public int selectedAppIndex = 0;
}

/// <summary>
/// Readers take android only when Application.platform is Android. Everything else, including the
/// editor, reads ios.
/// </summary>
public class ChannelItem
{
    public string ios = string.Empty;
    public string android = string.Empty;
}

public class AdjustInfo
{
    //是否启用
    public bool isEnable = false;

    // 普通事件匹配
    public AdjustBaseInfo normal;

    // 匹配事件
    public AdjustEvents events;

    //获得常规事件Token, 事件KEY.
    public List<string> GetNormal()
    {
        // Never returns null. A missing normal block, a missing platform list, or a list of only
        // null or empty strings gives a new empty list. Otherwise the configured list itself is
        // returned.
        List<string> ret = new List<string>();
        if (normal != null)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                ret = normal.android;
            }
            else
            {
                ret = normal.ios;
            }
        }
        if (IsEmpty(ret))
        {
            return new List<string>();
        }
        return ret;
    }

    /// <summary>
    /// Returns true for null, for an empty list, and for lists holding only null or empty strings.
    /// For example, ["", null] gives true and ["", "abc"] gives false.
    /// </summary>
    private bool IsEmpty(List<string> list)
    {
        bool empty = true;
        if (list != null)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (!string.IsNullOrEmpty(list[i]))
                {
                    empty = false;
                    break;
                }
            }
        }
        return empty;
    }

}

/// <summary>
/// SettingReader.GetAdjustAndroidEvents and GetAdjustiOSEvents return these dictionaries directly.
/// </summary>
public class AdjustEvents
{
    public Dictionary<string, string> ios;
    public Dictionary<string, string> android;
}

public class AdjustBaseInfo
{
    public List<string> ios;
    public List<string> android;
}


/// <summary>
/// Keyed by the channel id passed to SettingReader.GetU8Server and GetU8PaymentAppId.
/// </summary>
public class U8Setting
{
    public Dictionary<string, U8ChannelSetting> channels;
}

/// <summary>
/// appIds is keyed by environment. When the key is missing, GetU8PaymentAppId falls back to
/// runtime.payment.appIds.
/// </summary>
public class U8ChannelSetting
{
    /// <summary>
    /// 服务器ID
    /// </summary>
    public string server = string.Empty;

    /// <summary>
    /// 内涵支付的AppId
    /// </summary>
    public Dictionary<string, string> appIds;
}

/// <summary>
/// Android 相关配置数据
/// </summary>
public class AndroidSetting
{
    /// <summary>
    /// 启动Activity
    /// </summary>
    public string launcherActivity = "UnityPlayerNativeActivity";
    /// <summary>
    /// 要支持的Android SDK最小版本
    /// </summary>
    public string minSDKVersion = "15";
    /// <summary>
    /// 目标的sdk版本
    /// </summary>
    public string targetSDKVersion = "23";
    /// <summary>
    /// build tool
    /// </summary>
    public string buildToolsVersion = "23.0.1";
    /// <summary>
    /// 要编译的SDK版本
    /// </summary>
    public string compileSDKVersion = "23";
    /// <summary>
    /// 依赖的模块数据(包括SDK，pro)相对于StreamingAssets
    /// </summary>
    public List<string> modules;
    /// <summary>
    /// 要删除的依赖库
    /// </summary>
    public List<string> removeLibs;
    /// <summary>
    /// 替换的依赖库
    /// </summary>
    public List<string> dependLibs;
    /// <summary>
    /// 替换AndoridManifest.xml文件
    /// </summary>
    public Dictionary<string, string> replaceItems;
    /// <summary>
    /// 添加进AndoridManifest.xml文件
    /// </summary>
    public Dictionary<string, string> insertItems;
    /// <summary>
    /// 替换UnityPlayNativeActivity文件
    /// </summary>
    public Dictionary<string, string> replaceCodes;
    /// <summary>
    /// 插入UnityPlayNativeActivity文件
    ///里面是方法等属于UnityPlayNativeActivity里面的东西
    /// </summary>
    public Dictionary<string, string> insertCodes;

    /// <summary>
    /// 插入UnityPlayerNativeActivity头部代码
    /// 可以引用外面的库网络的库（一般SDK的文件）
    /// </summary>
    public Dictionary<string, string> insertBeforCodes;

    /// <summary>
    /// android key store path
    /// </summary>
    public string androidKeystorePath = "ixnelix_gog.keystore";

    /// <summary>
    /// android key store password
    /// </summary>
    public string androidKeystorePassword = "YOUR_KEYSTORE_PASSWORD";

    /// <summary>
    /// android key store alias
    /// </summary>
    public string androidKeystoreAlias = "ixnelix";

    /// <summary>
    /// android key store alias password
    /// </summary>
    public string androidKeystoreAliasPassword = "YOUR_KEYSTORE_ALIAS_PASSWORD";

}

public class IOSSetting
{
    /// <summary>
    /// UnityAppController.mm 的位置
    /// </summary>
    public string applicationController = "Classes/UnityAppController.mm";
    /// <summary>
    /// URL链接设置
    /// </summary>
    public class PlistSettingsData
    {
        /// <summary>
        /// Defaults to true when the plist block is present but omits this key.
        /// </summary>
        public bool clearURLTypes = true;
    }

    public PlistSettingsData plist;
}
