/*
 * Shows the result of a ten-times hero summon. It plays a fly-out animation with particles, then
 * flips the cards one by one: each HeroCardRotator calls back into OnFlipCardFinished.
 * OnDirectResult skips the flips and fills all result slots at once. While cards are revealed,
 * heroes at or above the configured announce quality are collected into _heros. Re-enabling the
 * buttons then offers an announcement popup, and agreeing sends a show-off request. Summoning
 * again from the dialog replaces the payloads and restarts the animation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UI;
using I2.Loc;

public class HeroRecruitTenLuckyDrawDialog : Dialog
{
    public class Parameter : DialogParameter
    {
        public bool showButton;
        public HeroRecruitData heroRecruitData;
        public List<HeroRecruitPayloadData> heroPayloads;

        /// <summary>
        /// When customSummonType is 0, the summon type and price come from heroRecruitData.
        /// Otherwise customSummonType and customPrice are used.
        /// </summary>
        public int customSummonType;
        public int customPrice;
    }

    public HeroCardRotator[] m_HeroCardRotators;
    public HeroCardResult[] m_HeroCardResults;
    public UIButton m_Back;
    public UIButton m_Close;
    public UIButton m_Button;

    public UILabel m_Price;
    public UILabel m_CallAgain;
    public Color m_CurrencyColor;
    public Animator m_FlyOut;
    public Animation m_Shake;
    public ParticleSystem m_ParticleSystem;
    public AnimationEventReceiver m_AnimationEventReceiver;

    public UISprite m_ItemIcon;

    public GameObject m_Trigger;
    public GameObject m_Content;
    public GameObject m_Direct;

    Parameter m_Parameter;
    /// <summary>
    /// Index of the card being flipped, shared by OnAnimationDone and OnFlipCardFinished.
    /// </summary>
    int m_CurrentIndex;
    /// <summary>
    /// Heroes that qualify for the announcement this round. The list is created lazily and cleared
    /// before each new summon or direct result.
    /// </summary>
    List<ParliamentHeroInfo> _heros;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        m_FlyOut.enabled = false;
        // The parameter is taken only on the first show. Later shows keep the current payloads
        // without replaying and only refresh the price.
        if (m_Parameter == null)
        {
            m_Parameter = orgParam as Parameter;
            PlayAnimation();
        }
        UpdatePrice();
    }

    public void OnRecruit()
    {
        // Short on currency: open the store with Price cast to int and send no request.
        if (Price > m_Parameter.heroRecruitData.GetCurrency())
        {
            m_Parameter.heroRecruitData.ShowStore((int)Price);
            return;
        }

        HeroRecruitUtils.Summon(SummonType, false, (bool ret, HeroRecruitPayload payload) =>
        {
            if (ret)
            {
                // Clears the previous round so its heroes are not announced again.
                if (_heros != null)
                {
                    _heros.Clear();
                }
                // The new payloads replace the old ones; PlayAnimation replays the reveal with
                // them.
                m_Parameter.heroPayloads = payload.GetPayloadData();
                PlayAnimation();
            }
        });
    }

    int SummonType
    {
        get { return m_Parameter.customSummonType == 0 ? m_Parameter.heroRecruitData.GetSummonType() : m_Parameter.customSummonType; }
    }

    /// <summary>
    /// Skips the flip sequence by hiding the animated content and showing the direct view, then
    /// fills one result slot per payload.
    /// </summary>
    public void OnDirectResult()
    {
        m_Content.SetActive(false);
        m_Direct.SetActive(true);

        if (_heros != null)
        {
            _heros.Clear();
        }
        // Assumes m_HeroCardResults has at least as many slots as there are payloads.
        for (int i = 0; i < m_Parameter.heroPayloads.Count; i++)
        {
            m_HeroCardResults[i].SetData(m_Parameter.heroPayloads[i]);
            ParliamentHeroInfo heroInfo = m_HeroCardResults[i].GetHeroInfo();
            if (heroInfo != null && heroInfo.quality == 3)
            {
                m_Shake.enabled = true;
                m_Shake.Play(PlayMode.StopAll);
            }
            // A hero is collected only when the show-off switch is on, the payload type is "hero",
            // its quality row exists, and its quality is at least the configured value. For
            // example, with a config value of 3, quality 4 qualifies and quality 2 does not.
            if (heroInfo != null && SwitchManager.Instance.GetSwitch("is_legend_showoff") && m_Parameter.heroPayloads[i].type == "hero")
            {
                ParliamentHeroQualityInfo qualitiInfo = ConfigManager.inst.DB_ParliamentHeroQuality.Get(heroInfo.quality.ToString());
                GameConfigInfo conf = ConfigManager.inst.DB_GameConfig.GetData("parliament_hero_summon_announce_quality");

                //加个判断新抽的英雄的等级是否 大于 配置文件中指定的等级
                if (qualitiInfo != null && conf != null && conf.ValueInt <= heroInfo.quality)
                {
                    if (_heros == null)
                    {
                        _heros = new List<ParliamentHeroInfo>();
                    }
                    _heros.Add(heroInfo);
                }
            }
        }

        //那组成功动画播放完毕后 恢复按钮的点击状态
        EnableButtons();
    }

    /// <summary>
    /// Resets every rotator and locks the buttons. It then starts the fly-out, and cards flip only
    /// after its end event.
    /// </summary>
    void PlayAnimation()
    {
        m_Content.SetActive(true);
        m_Direct.SetActive(false);
        for (int i = 0; i < m_HeroCardRotators.Length; i++)
        {
            m_HeroCardRotators[i].Reset();
        }
        DisableButtons();
        // showButton decides whether summoning again is offered at all.
        m_Button.gameObject.SetActive(m_Parameter.showButton);
        m_CallAgain.gameObject.SetActive(m_Parameter.showButton);
        m_ItemIcon.spriteName = m_Parameter.heroRecruitData.GetIcon();

        UpdatePrice();
        Play();
    }

    void UpdatePrice()
    {
        m_Price.text = Utils.FormatThousands(Price.ToString());
        m_Price.color = Price <= m_Parameter.heroRecruitData.GetCurrency() ? m_CurrencyColor : Color.red;
    }

    long Price
    {
        get { return m_Parameter.customSummonType == 0 ? m_Parameter.heroRecruitData.GetPrice() : m_Parameter.customPrice; }
    }

    void EnableButtons()
    {
        m_Back.isEnabled = true;
        m_Close.isEnabled = true;
        m_Button.isEnabled = true;
        // EnableButtons runs after the last flip or a direct result. It also triggers
        // ShowAnnounce, so the popup appears only once all heroes are revealed.
        m_CallAgain.gameObject.SetActive(m_Parameter.showButton);
        m_Trigger.SetActive(false);
        ShowAnnounce();
        // The text uses heroRecruitData's summon type, not SummonType. GetRecruitText returns
        // empty for any type other than legend.
        m_CallAgain.text = HeroRecruitUtils.GetRecruitText(m_Parameter.heroRecruitData.GetSummonType());

    }

    void DisableButtons()
    {
        m_Back.isEnabled = false;
        m_Close.isEnabled = false;
        m_Button.isEnabled = false;
        m_CallAgain.gameObject.SetActive(false);
        // m_Trigger is active only while the draw is animating.
        m_Trigger.SetActive(true);
    }

    void Play()
    {
        // The animation end event starts the card flips.
        m_AnimationEventReceiver.onAnimationEnd = OnAnimationDone;
        // Stop and Clear before Play make a repeat summon restart the particles from nothing.
        m_ParticleSystem.Stop();
        m_ParticleSystem.Clear();
        m_ParticleSystem.Play(true);
        AudioManager.Instance.StopAndPlaySound("sfx_city_hero_summon");
        m_FlyOut.enabled = true;
        m_FlyOut.Rebind(); //Animation可以内置状态，而Animator不可以；解决点击“再次召集”无法立即播放动画的问题
    }

    void OnAnimationDone()
    {
        m_CurrentIndex = 0;
        // Starts the chain at card 0; each finished flip advances to the next.
        m_HeroCardRotators[m_CurrentIndex].Play(m_Parameter.heroPayloads[m_CurrentIndex], OnFlipCardFinished);
    }

    void OnAnnouceCallback()
    {
        // The request is sent only when at least one hero was collected. It carries the player uid
        // and the collected internal ids, with no response handler.
        List <long> heroids = new List<long>();
        if (_heros != null && _heros.Count > 0)
        {
            for (int i = 0; i < _heros.Count; i++)
            {
                ParliamentHeroInfo heroInfo = _heros[i];
                heroids.Add(heroInfo.internalId);
            }
            RequestManager.inst.SendRequest("legend:showoffLegend", Utils.Hash(
            "uid", PlayerData.inst.uid,
            "legend_ids", heroids), null, true);
        }
    }

    /// <summary>
    /// Handles one finished card, then flips the next or unlocks the buttons. With 10 payloads,
    /// indexes 0 to 9 flip, and after 9 the index reaches 10 and EnableButtons runs.
    /// </summary>
    void OnFlipCardFinished()
    {
        ParliamentHeroInfo heroInfo = m_HeroCardRotators[m_CurrentIndex].GetHeroInfo();
        if (heroInfo != null)
        {
            // Quality 3 and above shake the view.
            if (heroInfo.quality >= 3)
            {
                m_Shake.enabled = true;
                m_Shake.Play(PlayMode.StopAll);
            }

            if (heroInfo != null && SwitchManager.Instance.GetSwitch("is_legend_showoff") && m_Parameter.heroPayloads[m_CurrentIndex].type == "hero")
            {
                ParliamentHeroQualityInfo qualitiInfo = ConfigManager.inst.DB_ParliamentHeroQuality.Get(heroInfo.quality.ToString());
                GameConfigInfo conf = ConfigManager.inst.DB_GameConfig.GetData("parliament_hero_summon_announce_quality");

                //加个判断新抽的英雄的等级是否 大于 配置文件中指定的等级
                if (qualitiInfo != null && conf != null && conf.ValueInt <= heroInfo.quality)
                {
                    if (_heros == null)
                    {
                        _heros = new List<ParliamentHeroInfo>();
                    }
                    _heros.Add(heroInfo);
                }
            }
        }
        m_CurrentIndex++;
        if (m_CurrentIndex < m_Parameter.heroPayloads.Count)
        {
            m_HeroCardRotators[m_CurrentIndex].Play(m_Parameter.heroPayloads[m_CurrentIndex], OnFlipCardFinished);
        }
        else
        {
            EnableButtons();
        }
    }

    void ShowAnnounce()
    {
        if (_heros == null || _heros.Count == 0)
        {
            return;
        }

        // Names are joined with commas and no trailing separator; for example, two heroes give
        // "A,B".
        string heroNames = string.Empty;
        for (int i = 0; i < _heros.Count; i++)
        {
            ParliamentHeroInfo info = _heros[i];
            heroNames += info.NameWithQualityColor;
            if (i != (_heros.Count - 1))
            {
                heroNames += ",";
            }
        }

        string tip = Utils.XLAT("tavern_lucky_star_hero_broadcast_description", 0, heroNames);

        long itemId = 0; 
        long itemCount = 0;
        // Reward item id comes from config. A missing config or item row leaves itemId at 0.
        GameConfigInfo conf = ConfigManager.inst.DB_GameConfig.GetData("parliament_hero_summon_announce_reward_id");
        if (conf != null)
        {
            string itemInternalId = conf.ValueString;
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemInternalId);
            if (itemInfo != null)
            {
                itemId = itemInfo.internalId;
            }
        }

        conf = ConfigManager.inst.DB_GameConfig.GetData("parliament_hero_summon_announce_reward_value");
        if (conf != null)
        {
            // The reward scales with the number of announced heroes; for example, a value of 50
            // with 2 heroes gives 100.
            itemCount = conf.ValueLong * _heros.Count;
        }

        // The popup opens only when both the item and the count are positive.
        if (itemId > 0 && itemCount > 0)
        {
            HeroCardAnnouncePopup.Parameter parameter = new HeroCardAnnouncePopup.Parameter();
            parameter.tip = tip;
            parameter.itemId = itemId;
            parameter.itemCount = itemCount;
            parameter.OnAgreeHandler = OnAnnouceCallback;
            UIManager.inst.OpenPopup("HeroCard/HeroCardAnnouncePopup", parameter);
        }

    }
}
