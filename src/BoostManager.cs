/*
 * Serves boost queries and confirmation prompts through one shared instance, created lazily by
 * Instance. GetBoostStaticInfoByCategory filters the configured boost table down to on-sale
 * entries of one category. The three warning methods follow one pattern. When the relevant shield
 * job id is non-zero, each reads a time from game config, divides it by 60 and puts it into a
 * localized message. It then opens the ConfirmWithPeaceShield popup and runs the caller's callback
 * only when the right-hand yes button is pressed; with no shield the callback runs at once.
 * ShowPeaceShieldWarning chains into ShowPeaceAlertShieldWarning, so breaking a peace pact can
 * raise two confirmations in turn.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Logs;
using DB;
using UI;
using I2.Loc;

/// <summary>
/// 加速管理器
/// </summary>
public class BoostManager
{
    /// <summary>
    /// Backing field for Instance, filled on its first read and never reset by the code shown here.
    /// </summary>
    private static BoostManager _instance;

    /// <summary>
    /// Being public, this constructor lets callers build instances apart from the shared one
    /// returned by Instance.
    /// </summary>
    public BoostManager()
    {
        
    }
    
    public static BoostManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = new BoostManager();
            return _instance;
        }
    }
    
    //////////////////////////动态数据、方法///////////////
    
    /// <summary>
    /// 获取类型的静态信息
    /// </summary>
    public List<BoostStaticInfo> GetBoostStaticInfoByCategory(BoostCategory category)
    {
        // A new list is returned on every call, empty when nothing matches; entries whose OnSale
        // is false are left out even when their category matches.
        List<BoostStaticInfo> ret = new List<BoostStaticInfo>();
        foreach (BoostStaticInfo staticInfo in ConfigManager.inst.DB_Boosts.Item2Boosts.Values)
        {
            if (staticInfo.Category == category && staticInfo.OnSale == true)
            {
                ret.Add(staticInfo);
            }
        }
        
        return ret;
    }

    //是否有和平护盾
    public bool HadPeaceShield()
    {
        // A non-zero job id is read as an active peace shield; zero means none.
        return PlayerData.inst.playerCityData.peaceShieldJobId != 0;
    }
    
    //进攻保护时，要检查是否有警报盾
    public void ShowAlertShieldWarning(Coordinate location, System.Action callBack, System.Action onClose)
    {
        // The city here comes from the given coordinate, unlike the other two warnings, which read
        // the player's own city data; a city that is not found counts as having no alert shield.
        CityData city = DBManager.inst.DB_City.Get(location);
        if (city!=null && city.alertShieldJobId != 0)
        {
            GameConfigInfo gInfo = ConfigManager.inst.DB_GameConfig.GetData("boost_alert_unprotected_time");
            // Integer division truncates, so a config value of 150 shows as 2 and a missing config
            // entry shows as 0.
            int time = gInfo != null ? gInfo.ValueInt / 60 : 0;

            Dictionary<string, string> para = new Dictionary<string, string>();
            // The time is passed under key "0" for GetWithPara to place into the localized
            // description.
            para.Add("0", time.ToString());
            
            ConfirmWithPeaceShieldPopup.Parameter param = new ConfirmWithPeaceShieldPopup.Parameter
            {
                setType = DoubleButtonPopup.SetType.LEFT_RIGHT_BUTTON,
                image = "Texture/ItemIcons/alert",
                title = ScriptLocalization.Get("id_uppercase_confirm", true),
                description = ScriptLocalization.GetWithPara("boost_attackfreeze_confirm_description", para, true),
                leftButtonText = ScriptLocalization.Get("id_uppercase_no", true),
                rightButtonText = ScriptLocalization.Get("id_uppercase_yes", true),
                leftButtonClickEvent = onClose,
                rightButtonClickEvent = () => {
                    if (callBack != null)
                        callBack();
                }
            };

            // Declining runs onClose as the left button event, so callBack only runs through the
            // yes button.
            UIManager.inst.OpenPopup("ConfirmWithPeaceShield", param);
        }
        else
        {
            // With no alert shield on that city, the action goes ahead at once and no popup is
            // shown.
            if (callBack != null)
                callBack();
        }
    }

    //打破和平盟约时，检查警报盾信息
    public void ShowPeaceAlertShieldWarning(System.Action callBack)
    {
        // Same flow as ShowAlertShieldWarning but against the player's own city, with a different
        // config key and message.
        if (PlayerData.inst.playerCityData.alertShieldJobId != 0)
        {
            GameConfigInfo gInfo = ConfigManager.inst.DB_GameConfig.GetData("break_alert_add_cd");
            int time = gInfo != null ? gInfo.ValueInt / 60 : 0;
            
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("0", time.ToString());
            
            // The left button event is null here, so answering no simply ends the chain without
            // running callBack.
            UIManager.inst.OpenPopup(
                "ConfirmWithPeaceShield",
                new ConfirmWithPeaceShieldPopup.Parameter
                {
                    setType = DoubleButtonPopup.SetType.LEFT_RIGHT_BUTTON,
                    image = "Texture/ItemIcons/alert",
                    title = ScriptLocalization.Get("id_uppercase_confirm", true),
                    description = ScriptLocalization.GetWithPara("boost_alert_break_cooldown_warning", para, true),
                    leftButtonText = ScriptLocalization.Get("id_uppercase_no", true),
                    rightButtonText = ScriptLocalization.Get("id_uppercase_yes", true),
                    leftButtonClickEvent = null,
                    rightButtonClickEvent = () => {
                        if (callBack != null)
                            callBack();
                    }
                }
            );
        }
        else
        {
            if (callBack != null)
                callBack();
        }
    }
    //打破和平盟约时，检查和平护盾信息
    public void ShowPeaceShieldWarning(System.Action callBack)
    {
        // Checked before the alert shield, so a player holding both shields must confirm twice
        // before callBack runs.
        if (PlayerData.inst.playerCityData.peaceShieldJobId != 0)
        {
            GameConfigInfo gInfo = ConfigManager.inst.DB_GameConfig.GetData("break_shield_add_cd");
            int time = gInfo != null ? gInfo.ValueInt / 60 : 0;

            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("0", time.ToString());
            
            UIManager.inst.OpenPopup(
                "ConfirmWithPeaceShield",
                new ConfirmWithPeaceShieldPopup.Parameter
                {
                    setType = DoubleButtonPopup.SetType.LEFT_RIGHT_BUTTON,
                    image = "Texture/ItemIcons/peaceshield",
                    title = ScriptLocalization.Get("id_uppercase_confirm", true),
                    description = ScriptLocalization.GetWithPara("peace_shield_break_cooldown_warning", para, true),
                    leftButtonText = ScriptLocalization.Get("id_uppercase_no", true),
                    rightButtonText = ScriptLocalization.Get("id_uppercase_yes", true),
                    leftButtonClickEvent = null,
                    rightButtonClickEvent = () => {
                        // Confirming the peace shield warning moves on to the alert shield check
                        // instead of running callBack directly.
                        ShowPeaceAlertShieldWarning(callBack);
                    }
                }
            );
        }
        else
        {
            // Even without a peace shield, the alert shield check still runs before callBack.
            ShowPeaceAlertShieldWarning(callBack);
        }
    }
    
    public bool CheckBoostIsStart(int item_internalId)
    {
        return false;
    }

    public float GetProgreeValue(int item_internalId)
    {
        return 0f;
    }

    public int GetBoostRemainTime(int item_internalId)
    {
        return 0;
    }
}
