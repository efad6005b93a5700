/*
 * Draws one buff row. SetData stores the cached entry, fills in the name, icon and value or
 * description according to the buff type, and hooks a per-second tick. Each tick rewrites the
 * remaining time and raises onKingdomBuffFinished once server time passes finishedTime. The tick
 * stays hooked until ClearData, so after expiry the event keeps firing every second until the
 * owner clears the row.
 */
using System.Collections.Generic;
using UnityEngine;
using Kingdoms.UI;

/// <summary>
/// 王国Buff或联盟Buff子项渲染器
/// </summary>
public class KingdomBuffSubItemRenderer : MonoBehaviour {
    public UITexture buffTexture;
    public UILabel buffName;
    public UILabel buffValue;
    public UILabel buffDesc;
    public UILabel buffFinishedTime;
    public UILabel buffExtInfo; // 附加信息，用来表示一段额外的文本信息（如触发法王技能2提示）

    public System.Action onKingdomBuffFinished;

    private KingdomBuffPayload.KingdomBuffData _buffData;

    /// <summary>
    /// UpdateUI runs first, then the tick is hooked, and one tick runs at once, so an entry that
    /// has already expired reports straight away.
    /// </summary>
    public void SetData(KingdomBuffPayload.KingdomBuffData buffData) {
        _buffData = buffData;
        UpdateUI();
        AddEventHandler();
        OnSecondEvent(0);
    }

    public void ClearData() {
        RemoveEventHandler();
    }

    /// <summary>
    /// The label shows finishedTime minus the server time. For example, with finishedTime 1000 at
    /// time 1001 the label is refreshed and the event fires, and it fires again on each later tick
    /// while this row stays subscribed.
    /// </summary>
    private void OnSecondEvent(int time) {
        if (_buffData != null && buffFinishedTime != null) {
            buffFinishedTime.text = Utils.FormatTime(_buffData.finishedTime - NetServerTime.inst.ServerTimestamp, true, false, true);
            if (NetServerTime.inst.ServerTimestamp > _buffData.finishedTime && onKingdomBuffFinished != null) {
                onKingdomBuffFinished();
            }
        }
    }

    private void AddEventHandler() {
        Oscillator.Instance.secondEvent += OnSecondEvent;
    }

    /// <summary>
    /// Removes the handler only while Oscillator.IsAvailable is true; otherwise it does nothing.
    /// </summary>
    private void RemoveEventHandler() {
        if (Oscillator.IsAvailable) {
            Oscillator.Instance.secondEvent -= OnSecondEvent;
        }
    }

    /// <summary>
    /// Value and description are hidden first, so each type's detail method shows only the label it
    /// uses; with no entry, both stay hidden.
    /// </summary>
    private void UpdateUI() {
        if (buffValue != null) {
            NGUITools.SetActive(buffValue.gameObject, false);
        }
        if (buffDesc != null) {
            NGUITools.SetActive(buffDesc.gameObject, false);
        }

        if (_buffData == null) {
            return;
        }
        switch (_buffData.buffType) {
            case KingdomBuffPayload.KingdomBuffType.KINGDOM:
                ShowKingdomBuffDetail();
                break;
            case KingdomBuffPayload.KingdomBuffType.ALLIANCE:
                ShowAllianceBuffDetail();
                break;
            case KingdomBuffPayload.KingdomBuffType.INDIVIDUAL:
                ShowIndividualBuffDetail();
                break;
            case KingdomBuffPayload.KingdomBuffType.HEAL_TROOP:
                ShowHealTroopBuffDetail();
                break;
            default:
                break;
        }

        if (buffFinishedTime != null) {
            buffFinishedTime.text = Utils.FormatTime(_buffData.finishedTime - NetServerTime.inst.ServerTimestamp, true, false, true);
        }

        if (buffExtInfo != null) {
            buffExtInfo.supportEncoding = true;
            buffExtInfo.text = GetBuffExtInfo();
        }
    }

    /// <summary>
    /// Kingdom and alliance entries get a usage line only when their id equals the kingdom buff id
    /// of the "after_war_training" king skill. The used count is total minus left: with a total of
    /// 10 and 3 left it shows "7/10", and with 0 left it shows "10/10" wrapped in red markup.
    /// Individual entries get the dragon shadow description, and heal-troop entries get an empty
    /// string.
    /// </summary>
    private string GetBuffExtInfo() {
        string value = string.Empty;
        switch (_buffData.buffType) {
            case KingdomBuffPayload.KingdomBuffType.KINGDOM:
            case KingdomBuffPayload.KingdomBuffType.ALLIANCE:
                if (_buffData != null) {
                    var king_skill_info = ConfigManager.inst.DB_KingSkill.GetByType("after_war_training");
                    if (null != king_skill_info && king_skill_info.KingdomBuffId == _buffData.buffId) {
                        var user_benefit_param = DB.DBManager.inst.DB_UserBenefitParam.Get(PlayerData.inst.uid);
                        if (null != user_benefit_param) {
                            long now = user_benefit_param.KingdomTrainTotal - user_benefit_param.KingdomTrainLeft;
                            long total = user_benefit_param.KingdomTrainTotal;
                            Dictionary<string, string> param = new Dictionary<string, string>();
                            if (now >= total) {
                                param.Add("0", string.Format("[ff0000]{0}/{1}[-]", now, total));
                            } else {
                                param.Add("0", string.Format("{0}/{1}", now, total));
                            }
                            value = I2.Loc.ScriptLocalization.GetWithPara("throne_king_skill_2_limit", param);
                        }
                    }
                }
                break;
            case KingdomBuffPayload.KingdomBuffType.INDIVIDUAL:
                value = Utils.XLAT("dragon_shadow_already_summoned_description");
                break;
        }
        return value;
    }

    /// <summary>
    /// Needs a benefitId above 0 that exists in the properties table. The value is shown as a
    /// percentage: 0.15 becomes "+15%".
    /// </summary>
    private void ShowKingdomBuffDetail() {
        KingdomBuffInfo buffInfo = ConfigManager.inst.DB_KingdomBuff.Get(_buffData.buffId);
        if (buffInfo != null) {
            if (buffInfo.benefitId > 0 && ConfigManager.inst.DB_Properties.Contains(buffInfo.benefitId)) {
                buffName.text = ConfigManager.inst.DB_Properties[buffInfo.benefitId].Name;
                buffValue.text = (_buffData.benefitValue >= 0 ? "+" : "-") + _buffData.benefitValue * 100 + "%";
                BuilderFactory.Instance.HandyBuild(buffTexture, buffInfo.ImagePath, null);
                NGUITools.SetActive(buffValue.gameObject, true);
            }
        }
    }

    /// <summary>
    /// Alliance rows show the temple skill's description in place of a numeric value.
    /// </summary>
    private void ShowAllianceBuffDetail() {
        TempleSkillInfo itemData = _buffData.buff as TempleSkillInfo;
        if (itemData != null) {
            buffName.text = itemData.Name;
            buffDesc.text = ConfigManager.inst.DB_TempleSkill.GetSkillDescription(itemData.internalId);
            BuilderFactory.Instance.HandyBuild(buffTexture, itemData.IconPath, null);
            NGUITools.SetActive(buffDesc.gameObject, true);
        }
    }

    /// <summary>
    /// The dragon phantom row has a fixed name and icon and no value.
    /// </summary>
    private void ShowIndividualBuffDetail() {
        DB.DragonData dragonData = PlayerData.inst.dragonData;
        string iconPath = DragonUtils.GetDragonPhantomBuffIconPath();

        BuilderFactory.Instance.HandyBuild(buffTexture, iconPath, null);
        buffName.text = Utils.XLAT("dragon_shadow_name");
        Utils.SetActive(buffValue.gameObject, false); //龙残影没有数值
    }

    /// <summary>
    /// The "+" is added only when the value is 0 or above, so 0.2 shows as "+20%". The icon comes
    /// from the property definition of benefitId1, and no icon is set if that definition is null.
    /// </summary>
    private void ShowHealTroopBuffDetail() {
        BuffInfo buffInfo = ConfigManager.inst.DB_Buff.Get(_buffData.buffId);
        if (buffInfo != null) {
            PropertyDefinition definition = ConfigManager.inst.DB_Properties[buffInfo.benefitId1];
            buffName.text = buffInfo.LocName;
            buffValue.text = (_buffData.benefitValue >= 0 ? "+" : string.Empty) + (_buffData.benefitValue * 100) + "%";
            if (definition != null) {
                BuilderFactory.Instance.HandyBuild(buffTexture, definition.ImagePath, null);
            }
            NGUITools.SetActive(buffValue.gameObject, true);
        }
    }

}
