/*
 * Shows how many wounded troops the alliance holds in kingdom hospitals, what share an instant
 * heal covers, and the price of the in-app product that buys it. OnOpen sends the count request
 * and draws at once with the stored count; the reply then decodes "amount" and draws again. The
 * percentage comes from game config and the product from the special-offer table. Pressing heal
 * closes the popup and starts the purchase.
 */
using UI;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// @pop.client.command.query GuildKingdom:HealWarrior
/// 弹框
/// 联盟中王国医院治疗出来的伤兵
/// </summary>
public class TreatAllianceWoundedPopup : Popup
{
    #region GameObject
    /// <summary>
    /// 描述
    /// </summary>
    public UILabel title;
    public UILabel usedDes;
    public UILabel currentWoundedDes;
    public UILabel reliveDes;
    public UILabel instantHeal;
    public UILabel price;
    public UITexture icon;
    public UIButton healBtn;
    #endregion

    #region const
    //Icon路径
    private const string ICON_PATH = "Texture/Benefits/ui_ann_alliance_hospital";
    #endregion

    #region attribute
    //联盟中王国医院的伤兵
    private long allianeKingdomHospitalWounded = 0;
    //立刻治疗的需要的伤兵当前占比
    private double healPercent = 0;
    //商品信息
    private IapSpecialInfo healInfo;
    #endregion

    #region Ovrride Methods
    public override void OnOpen(UIControler.UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        RequestAllianceKingdomHospitalWounded(OnRequestCallback);
        // This first draw uses a count of 0 until the reply arrives, so the heal button starts
        // disabled.
        UpdateUI();
    }
    /// <summary>
    /// 关闭时
    /// </summary>
    /// <param name="orgParam"></param>
    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// 更新UI显示
    /// </summary>
	private void UpdateUI()
	{
        GameConfigInfo gameConfigInfo = ConfigManager.inst.DB_GameConfig.GetData("kingdom_hospital_healing_immediately_percent");
        if(gameConfigInfo != null)
        {
            healPercent = gameConfigInfo.Value;
        }

        healInfo = ConfigManager.inst.DB_IapSpecial.GetByType("kingdom_hospital_healing");

        // Without the product the method stops here, before any label is set.
        if (healInfo == null)
            return;
        Dictionary<string, string> tmpDic = new Dictionary<string, string>();

        title.text = Utils.XLAT("event_kingdom_hosptial_alliance_heal");

        // 联盟中立刻治疗需要的伤兵占已存在的伤兵比例为healPercent，即healPercent*allianeKingdomHospitalWounded
        tmpDic.Clear();
        tmpDic.Add("0", (100 * healPercent).ToString());
        usedDes.text = I2.Loc.ScriptLocalization.GetWithPara("kingdom_hosptial_alliance_heal_hint", tmpDic);

        // 当前联盟伤兵量
        tmpDic.Clear();
        tmpDic.Add("0", allianeKingdomHospitalWounded.ToString());
        currentWoundedDes.text = I2.Loc.ScriptLocalization.GetWithPara("kingdom_hosptial_alliance_exsited", tmpDic);

        // 一联盟伤兵量 / 当前联盟伤兵总数
        tmpDic.Clear();
        // The healed amount is the total times the fraction, rounded up: 25 wounded at 0.3 give
        // 7.5, shown as 8.
        tmpDic.Add("0", Utils.CeilToLong(allianeKingdomHospitalWounded * healPercent).ToString());
        reliveDes.text = I2.Loc.ScriptLocalization.GetWithPara("kingdom_hosptial_alliance_healed", tmpDic);

        tmpDic.Clear();
        instantHeal.text = Utils.XLAT("kingdom_hosptial_alliance_heal_immediately");

        // The load callback has an empty body.
        BuilderFactory.Instance.HandyBuild(icon, ICON_PATH, (UIWidget widget, bool success) => {  });

        price.text = PaymentManager.Instance.GetFormattedPrice(healInfo.ProductId, healInfo.payId);

        // 伤兵量为0，button换为不可点击
        if (allianeKingdomHospitalWounded == 0)
        {
            healBtn.isEnabled = false;
        }
        else
        {
            healBtn.isEnabled = true;
        }
    }

    #endregion

    #region OnClick
    /// <summary>
    /// 关闭按钮点击事件
    /// </summary>
    public void OnCloseBtnClicked()
    {
        UIManager.inst.ClosePopup(ID);
    }
    /// <summary>
    /// 立刻治疗点击事件
    /// </summary>
    public void OnInstantHealCliced()
    {
        UIManager.inst.ClosePopup(ID);
        // The popup is closed before the purchase starts; on success a toast is shown.
        IAPStorePackagePayload.Instance.BuySpecialProduct(healInfo.internalId, healInfo.ProductId, healInfo.id, healInfo.IapGroupName, delegate
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_hosptial_alliance_heal_success"), null, 3f, true);
            UIManager.inst.ClosePopup(ID);
        });
    }
    #endregion

    #region 协议回调
    private void Decode(object data)
    {
        // Null data is ignored, and a reply without "amount" leaves the previous count in place.
        if (data == null) return;
        Hashtable inData = data as Hashtable;

        if (inData.ContainsKey("amount"))
        {
            allianeKingdomHospitalWounded = Utils.TryParseLong(inData, "amount");
        }
    }

    private void OnRequestCallback(bool ret, object data)
    {
        // Unity's overloaded equality treats a destroyed object as null, so a reply that arrives
        // after the popup is gone is dropped.
        if (this == null)
        {
            return;
        }
        else
        {
            UpdateUI();
       }
    }
    #endregion

    #region 协议请求
    private void RequestAllianceKingdomHospitalWounded(Action<bool, object> callback, bool blockScreen = true)
    {
        MessageHub.inst.GetPortByAction("alliance:getAllianceTotalKingdomHospitalTroopsAmount").SendRequest(null, (bool ret, object data) =>
        {
            // Only a successful reply decodes and calls back; on failure the popup keeps its first
            // draw.
            if (ret)
            {
                Decode(data);
                if (callback != null)
                {
                    callback(ret, data);
                }
            }
        }, blockScreen);
    }
    #endregion

}
