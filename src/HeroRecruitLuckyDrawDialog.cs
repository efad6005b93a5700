/*
 * Shows one summon result. OnShow stores the parameter once and plays the card flip through
 * HeroCardRotator, with the buttons disabled. OnFlipFinished fills in the name, may toast and
 * offer the kingdom announcement, and enables the buttons again. OnRecruit either opens the store
 * when currency is short, or summons again and replays the flip with the first returned payload.
 * SummonType and Price let a nonzero customSummonType override the recruit data, and OnClose drops
 * the parameter so the next show starts fresh.
 */
using System.Collections.Generic;
using I2.Loc;
using UI;
using UnityEngine;

/// <summary>
/// Shows one hero summon result: the card turns over; with showButton the player may summon again
/// at the shown price (the legend summon or the opener's custom summon). A new hero of high enough
/// quality may be announced to the kingdom (with the announce switch on).
/// </summary>
public class HeroRecruitLuckyDrawDialog : Dialog
{
    public class Parameter : DialogParameter
    {
        public bool showButton;
        public bool needToast = true;
        public HeroRecruitData heroRecruitData;
        public HeroRecruitPayloadData heroPayload;
        public int customSummonType;
        public int customPrice;
    }

    public HeroCardRotator m_HeroCardRotator;
    public UIButton m_Back;
    public UIButton m_Close;
    public UIButton m_Button;
    public UILabel m_Price;
    public UILabel m_CallAgain;
    public UILabel m_HeroName;
    public UISprite m_ItemIcon;
    public Color m_CurrencyColor = Color.white;

    private Parameter m_Parameter;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // The parameter is taken and the flip played only while none is held. A repeat OnShow
        // before OnClose therefore only refreshes the price.
        if (m_Parameter == null)
        {
            m_Parameter = orgParam as Parameter;
            Play();
        }
        UpdatePrice();
    }

    private int SummonType
    {
        // A nonzero customSummonType wins. With customSummonType 3 and customPrice 500, the summon
        // uses type 3 and costs 500, whatever the recruit data says.
        get { return m_Parameter.customSummonType != 0 ? m_Parameter.customSummonType : m_Parameter.heroRecruitData.GetSummonType(); }
    }

    private long Price
    {
        get { return m_Parameter.customSummonType != 0 ? m_Parameter.customPrice : m_Parameter.heroRecruitData.GetPrice(); }
    }

    private void Play()
    {
        // Without a payload nothing plays and the buttons keep their current state.
        if (m_Parameter == null || m_Parameter.heroPayload == null)
            return;
        // The buttons stay disabled until OnFlipFinished, so the player can't leave or summon
        // again during the flip.
        SetButtonsEnabled(false);
        if (m_Button != null)
            m_Button.gameObject.SetActive(m_Parameter.showButton);
        if (m_ItemIcon != null && m_Parameter.heroRecruitData != null)
            m_ItemIcon.spriteName = m_Parameter.heroRecruitData.GetIcon();
        if (m_HeroName != null)
            m_HeroName.text = string.Empty;
        AudioManager.Instance.StopAndPlaySound("sfx_city_hero_summon");
        m_HeroCardRotator.Reset();
        m_HeroCardRotator.Play(m_Parameter.heroPayload, OnFlipFinished);
    }

    private void OnFlipFinished()
    {
        ParliamentHeroInfo heroInfo = m_HeroCardRotator.GetHeroInfo();
        if (heroInfo != null && m_HeroName != null)
            m_HeroName.text = heroInfo.NameWithQualityColor;
        // The success toast and the announcement apply only to payloads of type "hero", and only
        // when the rotator resolved a hero.
        if (heroInfo != null && m_Parameter.needToast && m_Parameter.heroPayload.type == "hero")
        {
            Dictionary<string, string> para = new Dictionary<string, string>();
            para["0"] = heroInfo.Name;
            UIManager.inst.toast.Show(ScriptLocalization.GetWithPara("toast_hero_summon_success", para, true), null, 3f, false);
        }
        SetButtonsEnabled(true);
        if (heroInfo != null && m_Parameter.heroPayload.type == "hero")
            ShowAnnounce(heroInfo);
    }

    private void ShowAnnounce(ParliamentHeroInfo heroInfo)
    {
        // The announcement needs the is_legend_showoff switch, a hero quality at least the
        // configured threshold, an existing reward item and a positive reward count. If any of
        // these is missing it silently does nothing.
        if (!SwitchManager.Instance.GetSwitch("is_legend_showoff"))
            return;
        GameConfigInfo quality = ConfigManager.inst.DB_GameConfig.GetData("parliament_hero_summon_announce_quality");
        if (quality == null || heroInfo.quality < quality.ValueInt)
            return;
        GameConfigInfo rewardId = ConfigManager.inst.DB_GameConfig.GetData("parliament_hero_summon_announce_reward_id");
        GameConfigInfo rewardValue = ConfigManager.inst.DB_GameConfig.GetData("parliament_hero_summon_announce_reward_value");
        ItemStaticInfo item = rewardId != null ? ConfigManager.inst.DB_Items.GetItem(rewardId.ValueString) : null;
        if (item == null || rewardValue == null || rewardValue.ValueLong <= 0)
            return;
        // The hero id is copied to a local so the agree handler sends that hero even if the dialog
        // later shows another.
        long heroId = heroInfo.internalId;
        HeroCardAnnouncePopup.Parameter parameter = new HeroCardAnnouncePopup.Parameter();
        parameter.tip = Utils.XLAT("tavern_lucky_star_hero_broadcast_description", 0, heroInfo.NameWithQualityColor);
        parameter.itemId = item.internalId;
        parameter.itemCount = rewardValue.ValueLong;
        parameter.OnAgreeHandler = () =>
        {
            RequestManager.inst.SendRequest("legend:showoffLegend", Utils.Hash("uid", PlayerData.inst.uid, "legend_ids", new List<long> { heroId }), null, true);
        };
        UIManager.inst.OpenPopup("HeroCard/HeroCardAnnouncePopup", parameter);
    }

    private void UpdatePrice()
    {
        if (m_Parameter == null || m_Parameter.heroRecruitData == null || m_Price == null)
            return;
        m_Price.text = Utils.FormatThousands(Price.ToString());
        // The price turns red when it exceeds the owned currency. For example, a price of 1500
        // against 1000 owned is red, and 1000 against 1000 keeps m_CurrencyColor.
        m_Price.color = Price <= m_Parameter.heroRecruitData.GetCurrency() ? m_CurrencyColor : Color.red;
        if (m_CallAgain != null)
        {
            m_CallAgain.gameObject.SetActive(m_Parameter.showButton);
            m_CallAgain.text = HeroRecruitUtils.GetRecruitText(SummonType);
        }
    }

    private void SetButtonsEnabled(bool enabled)
    {
        if (m_Back != null)
            m_Back.isEnabled = enabled;
        if (m_Close != null)
            m_Close.isEnabled = enabled;
        if (m_Button != null)
            m_Button.isEnabled = enabled;
    }

    public void OnRecruit()
    {
        if (m_Parameter == null || m_Parameter.heroRecruitData == null)
            return;
        if (Price > m_Parameter.heroRecruitData.GetCurrency())
        {
            // The price is cast to int for the store, which is told how much is needed.
            m_Parameter.heroRecruitData.ShowStore((int)Price);
            return;
        }
        HeroRecruitUtils.Summon(SummonType, false, (bool ret, HeroRecruitPayload payload) =>
        {
            // this == null uses Unity's check for a destroyed object, so a reply that arrives
            // after the dialog is gone is ignored.
            if (!ret || this == null)
                return;
            List<HeroRecruitPayloadData> payloads = payload.GetPayloadData();
            if (payloads.Count == 0)
                return;
            // Only the first payload of the reply is shown. The price is refreshed because the
            // summon changed the owned currency.
            m_Parameter.heroPayload = payloads[0];
            Play();
            UpdatePrice();
        });
    }

    public void OnBackBtnPressed()
    {
        UIManager.inst.BackToPreDlg();
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.CloseDlg();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        m_HeroCardRotator.Reset();
        m_Parameter = null;
    }
}
