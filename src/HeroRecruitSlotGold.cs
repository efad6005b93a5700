/*
 * Drives the gold (legend) recruit slot. UpdateUI reads the legend summon group and its activity
 * hero from config. It prices the single and ten-times summons against the player's currency and
 * stores the activity end time. The two recruit handlers read those stored config fields, so
 * UpdateUI has to run first. Each frame, Update compares server time with the end time and
 * switches between an unknown card and a live event hero card with a countdown.
 */
using DB;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class HeroRecruitSlotGold : HeroRecruitSlot
{
    /// <summary>
    /// Prefab for the event hero card; the asset is unloaded right after the card is instantiated,
    /// and only the instance is kept.
    /// </summary>
    public const string CARD_PATH = "Prefab/UI/Common/ParliamentHeroCard";

    public GameObject m_UnknownCard;
    public GameObject m_EventCard;
    public GameObject m_RootNode;
    public UILabel m_EndTime;

    public UILabel m_OncePrice;
    public UILabel m_TenTimesPrice;

    /// <summary>
    /// The event hero card instance, parented under m_RootNode. It is created once when the
    /// activity is running and destroyed when it ends.
    /// </summary>
    GameObject m_HeroCard;
    ParliamentHeroSummonGroupInfo m_ParliamentHeroSummonGroupInfo;
    ParliamentHeroInfo m_ParliamentHeroInfo;
    /// <summary>
    /// Activity end as a server timestamp, compared against NetServerTime each frame.
    /// </summary>
    long m_ActivityEndTime;

    public override void UpdateUI(HeroRecruitData data)
    {
        base.UpdateUI(data);

        // Both base buttons are hidden here, so this slot buys through OnRecruitOnce and
        // OnRecruitTenTimes.
        m_BuyButton.gameObject.SetActive(false);
        m_FreeButton.gameObject.SetActive(false);

        // The summon group row is keyed by the legend summon type's integer value as a string.
        m_ParliamentHeroSummonGroupInfo = ConfigManager.inst.DB_ParliamentHeroSummonGroup.Get(((int)HeroRecruitData.SUMMON_TYPE.SUMMON_TYPE_LEGEND).ToString());
        m_ParliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get(m_ParliamentHeroSummonGroupInfo.activityHero);
        //调用后台的时区将字符串转为long型时间戳
        m_ActivityEndTime = Utils.DateTime2ServerTime(m_ParliamentHeroSummonGroupInfo.activityEndTime);

        m_OncePrice.text = m_ParliamentHeroSummonGroupInfo.reqItemCount.ToString();
        // Red only when the price exceeds the currency; an equal amount counts as affordable.
        m_OncePrice.color = m_ParliamentHeroSummonGroupInfo.reqItemCount <= data.GetCurrency() ? m_CurrencyColor : Color.red;

        // Ten-times price is reqItemCount * tenPriceRate; for example, 100 and 9 gives 900.
        m_TenTimesPrice.text = (m_ParliamentHeroSummonGroupInfo.reqItemCount * m_ParliamentHeroSummonGroupInfo.tenPriceRate).ToString();
        m_TenTimesPrice.color = m_ParliamentHeroSummonGroupInfo.reqItemCount * m_ParliamentHeroSummonGroupInfo.tenPriceRate <= data.GetCurrency() ? m_CurrencyColor : Color.red;

        m_TipLabel.text = HeroRecruitUtils.GetRecruitText((int)HeroRecruitData.SUMMON_TYPE.SUMMON_TYPE_LEGEND);

        // Sets the card state at once instead of waiting for the next Update.
        UpdateEventCard();
    }

    public void OnRecruitOnce()
    {
        // Short on currency: open the store with the required amount and send no request.
        if (m_ParliamentHeroSummonGroupInfo.reqItemCount > m_HeroRecruitData.GetCurrency())
        {
            m_HeroRecruitData.ShowStore(m_ParliamentHeroSummonGroupInfo.reqItemCount);
            return;
        }

        // false marks this as a paid summon. On success the single-draw dialog opens with the
        // first payload entry.
        HeroRecruitUtils.Summon((int)HeroRecruitData.SUMMON_TYPE.SUMMON_TYPE_LEGEND, false, (bool ret, HeroRecruitPayload payload) =>
        {
            if (ret)
            {
                List<HeroRecruitPayloadData> payloads = payload.GetPayloadData();
                HeroRecruitLuckyDrawDialog.Parameter parameter = new HeroRecruitLuckyDrawDialog.Parameter();
                parameter.heroPayload = payloads[0];
                parameter.showButton = true;
                parameter.heroRecruitData = m_HeroRecruitData;
                parameter.customSummonType = (int)HeroRecruitData.SUMMON_TYPE.SUMMON_TYPE_LEGEND;
                parameter.customPrice = m_ParliamentHeroSummonGroupInfo.reqItemCount;
                UIManager.inst.OpenDlg("HeroCard/HeroRecruitLuckyDrawDialog", parameter, true, true, true);
            }
        });
    }

    public void OnRecruitTenTimes()
    {
        // Uses the same product as the displayed ten-times price, so the check matches the label
        // colour.
        if (m_ParliamentHeroSummonGroupInfo.reqItemCount * m_ParliamentHeroSummonGroupInfo.tenPriceRate > m_HeroRecruitData.GetCurrency())
        {
            m_HeroRecruitData.ShowStore(m_ParliamentHeroSummonGroupInfo.reqItemCount * m_ParliamentHeroSummonGroupInfo.tenPriceRate);
            return;
        }
        // The request uses the LEGEND_TEN type, while the price comes from the LEGEND group row.
        HeroRecruitUtils.Summon((int)HeroRecruitData.SUMMON_TYPE.SUMMON_TYPE_LEGEND_TEN, false, (bool ret, HeroRecruitPayload payload) =>
        {
            if (ret)
            {
                List<HeroRecruitPayloadData> payloads = payload.GetPayloadData();
                HeroRecruitTenLuckyDrawDialog.Parameter parameter = new HeroRecruitTenLuckyDrawDialog.Parameter();
                parameter.heroPayloads = payloads;
                parameter.showButton = true;
                parameter.heroRecruitData = m_HeroRecruitData;
                parameter.customSummonType = (int)HeroRecruitData.SUMMON_TYPE.SUMMON_TYPE_LEGEND_TEN;
                // With a nonzero customSummonType, the dialog's Price property returns this value,
                // so "call again" keeps the legend ten-times price.
                parameter.customPrice = m_ParliamentHeroSummonGroupInfo.reqItemCount * m_ParliamentHeroSummonGroupInfo.tenPriceRate;
                UIManager.inst.OpenDlg("HeroCard/HeroRecruitTenLuckyDrawDialog", parameter, true, true, true);
            }
        });
    }

    /// <summary>
    /// Runs every frame so the countdown ticks and the card swaps as soon as the activity ends.
    /// </summary>
    void Update()
    {
        UpdateEventCard();
    }

    void UpdateEventCard()
    {
        // True only when the activity hero was found and server time has not passed the end time.
        bool isLegend = m_ParliamentHeroInfo != null ? NetServerTime.inst.ServerTimestamp <= m_ActivityEndTime : false;
        if (isLegend)
        {
            // Remaining seconds, cast to int for FormatTime.
            m_EndTime.text = Utils.FormatTime((int)(m_ActivityEndTime - NetServerTime.inst.ServerTimestamp), true, false, true);

            // Unity's bool conversion also treats a destroyed object as missing. This check
            // creates the card once and reuses it on later frames.
            if (!m_HeroCard)
            {
                m_HeroCard = CreateParliamentHeroCard();
                ParliamentHeroCard card = m_HeroCard.GetComponent<ParliamentHeroCard>();
                card.SetData(m_ParliamentHeroInfo);
            }
        }
        else
        {
            DeleteHeroCard();
        }

        // Exactly one of the unknown card and the event card is visible.
        m_UnknownCard.SetActive(!isLegend);
        m_EventCard.SetActive(isLegend);
    }

    void DeleteHeroCard()
    {
        if (m_HeroCard)
        {
            GameObject.Destroy(m_HeroCard);
            m_HeroCard = null;
        }
    }

    GameObject CreateParliamentHeroCard()
    {
        // The loaded asset is unloaded right after Instantiate; the instance stays.
        GameObject obj = Object.Instantiate(AssetManager.Instance.Load(CARD_PATH)) as GameObject;
        AssetManager.Instance.UnLoadAsset(CARD_PATH);
        obj.transform.SetParent(m_RootNode.transform);
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localScale = Vector3.one;
        obj.SetActive(true);
        return obj;
    }
}
