/*
 * Popup that lets the player claim roulette tokens from two sources: gold topped up and daily
 * activity points. OnOpen stores the completion callback, subscribes a per-second tick, reads
 * group config and payload totals, and then draws both sections. Claim buttons send a token
 * request tagged with the collect type. On success the popup plays the collect effect, recomputes
 * and redraws, then invokes the callback. OnClose removes the tick subscription added in OnOpen.
 */
using System.Collections.Generic;
using System;
using UI;
using I2.Loc;
using UnityEngine;

public class RouletteFreeRewardPopup : Popup
{
    const string RECHARGE_GOLD_COUNT = "tavern_dice_gold_topup_tip";
    const string PAY_GOLD_COUNT = "event_lucky_draw_gold_topup_num";
    const string AVAILABLE_GOLD_COUNT = "event_lucky_draw_draws_remaining";
    const string CLIAMED_GOLD_COUNT = "event_lucky_draw_draws_taken";
    const string DAILY_TIP = "event_lucky_draw_daily_reward_tip";
    const string ROULETTE_CLOSED = "tavern_chance_closed_description";

    /// <summary>
    /// Carries the callback run after a successful claim, so the opener can refresh its own data.
    /// </summary>
    public class Parameter : Popup.PopupParameter
    {
        public Action CollectCompleteHandler;
    }

    /// <summary>
    /// Cast to int for the token request, so PAYMENT is sent as 1 and DAILY as 2.
    /// </summary>
    public enum CollectType
    {
        PAYMENT = 1,
        DAILY = 2,
    }

    public UILabel topItemTitle;
    public UILabel totalValue;
    public UILabel claimedValue;
    public UILabel remainingValue;
    public UITexture topItemTexture;

    public UILabel requireDis;
    public UITexture bottomItemTexture;
    public UILabel count;
    public UIButton topGetMoreBtn;
    public UIButton topCliamBtn;
    public UIButton bottomGotoBtn;
    public UIButton bottomCliamBtn;

    /// <summary>
    /// From group config: gold needed per step and tokens per step for top-ups, plus the daily
    /// score needed and the tokens it grants.
    /// </summary>
    int itemGold;
    int itemNum;
    int itemDailySocre;
    int itemDailyNum;

    long paymentGotGold;
    long claimedGold;
    /// <summary>
    /// Tokens still claimable from top-ups; it can come out negative, so display and button choice
    /// treat it as zero.
    /// </summary>
    long remainingGold;
    long itemId;

    /// <summary>
    /// Set before each request and read in the callback to choose which effect to show.
    /// </summary>
    CollectType type;

    Action collectCompleteHandler;
    Parameter param;

    /// <summary>
    /// A non-null parameter must be a Parameter, since the cast result is dereferenced; with null,
    /// no callback is kept. The tick is subscribed before drawing so that it can override the total
    /// once the roulette closes.
    /// </summary>
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        if (orgParam != null)
        {
            param = orgParam as Parameter;
            collectCompleteHandler = param.CollectCompleteHandler;
        }

        AddEventHandler();
        InitData();
        UpdateUI();      
    }

    private void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += OnSecondEvent;
    }

    /// <summary>
    /// Runs each second and, while the roulette is closed, forces the top-up total label to show 0.
    /// </summary>
    private void OnSecondEvent(int time)
    {
        if (RoulettePayload.Instance.IsRouletteClose)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("0", "0");

            totalValue.text = ScriptLocalization.GetWithPara(PAY_GOLD_COUNT, param);
        }
    }

    private void RemoveEventHandler()
    {
        Oscillator.Instance.secondEvent -= OnSecondEvent;
    }

    private void InitData()
    {
        // If the group config is missing, the item fields keep their earlier values, which are
        // zero on first open.
        long groupId = RoulettePayload.Instance.GroupId;
        TavernWheelGroupInfo tavernWheelGroupInfo = ConfigManager.inst.DB_TavernWheelGroup.Get(groupId);
        if(tavernWheelGroupInfo != null)
        {
            itemGold = tavernWheelGroupInfo.itemGold;
            itemNum = tavernWheelGroupInfo.itemNumber;
            itemDailySocre = tavernWheelGroupInfo.itemDailyScore;
            itemDailyNum = tavernWheelGroupInfo.itemDailyNumber;
            itemId = tavernWheelGroupInfo.itemId;
        }

        paymentGotGold = RoulettePayload.Instance.PaymentGotGold;
        claimedGold = RoulettePayload.Instance.ClaimedGold;
        // Integer division is used. For example, gold 2500, itemGold 1000, itemNum 2 and claimed 1
        // give 2500/1000*2-1 = 3. An itemGold of 0 gives 0.
        remainingGold = itemGold != 0 ? paymentGotGold / itemGold * itemNum - claimedGold : 0;
    }

    void UpdateUI()
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("0", itemGold.ToString());
        param.Add("1", itemNum.ToString());
        topItemTitle.text = ScriptLocalization.GetWithPara(RECHARGE_GOLD_COUNT, param);

        param.Clear();      
        param.Add("0", Utils.FormatThousands(paymentGotGold.ToString()));
        totalValue.text = ScriptLocalization.GetWithPara(PAY_GOLD_COUNT, param);

        param.Clear();
        param.Add("0", claimedGold.ToString());
        claimedValue.text = ScriptLocalization.GetWithPara(CLIAMED_GOLD_COUNT, param);

        param.Clear();
        // Negative remainders are shown as 0.
        param.Add("0", (remainingGold > 0 ? remainingGold : 0).ToString());
        remainingValue.text = ScriptLocalization.GetWithPara(AVAILABLE_GOLD_COUNT, param);

        count.text = itemDailyNum.ToString();
        int currentPoint = DB.DBManager.inst.DB_DailyActives.CurrentPoint;
        // Shows current points against the required score, e.g. "80/100".
        string curScore = currentPoint.ToString() + "/" + itemDailySocre.ToString();
        param.Clear();
        param.Add("0", curScore);
        requireDis.text = ScriptLocalization.GetWithPara(DAILY_TIP, param);

        // The top section offers claiming only when tokens remain, and the top-up link otherwise.
        if (remainingGold > 0)
        {
            topGetMoreBtn.gameObject.SetActive(false);
            topCliamBtn.gameObject.SetActive(true);
        }
        else
        {
            topGetMoreBtn.gameObject.SetActive(true);
            topCliamBtn.gameObject.SetActive(false);
        }
        
        // Below the required score, the player is sent to daily activities. At or above it the
        // claim button shows, but it is disabled once the daily token has been taken.
        if (currentPoint < itemDailySocre)
        {
            bottomGotoBtn.gameObject.SetActive(true);
            bottomCliamBtn.gameObject.SetActive(false);
        }
        else
        {
            bottomGotoBtn.gameObject.SetActive(false);
            bottomCliamBtn.gameObject.SetActive(true);

            if(!RoulettePayload.Instance.DailyClaimable)
            {
                bottomCliamBtn.isEnabled = false;
            }
        }
       
        string itemIcon = string.Empty;
        ItemStaticInfo itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
        if (itemStaticInfo != null)
        {
            itemIcon = itemStaticInfo.ImagePath;
        }

        // Both textures show the icon of the group's item.
        MarksmanPayload.Instance.FeedMarksmanTexture(topItemTexture, itemIcon);
        MarksmanPayload.Instance.FeedMarksmanTexture(bottomItemTexture, itemIcon);
    }
                    
    /// <summary>
    /// Logs the click, closes this popup, then opens the in-app store.
    /// </summary>
    public void OnGetMoreBtnClicked()
    {
        if (RoulettePayload.Instance.IsRoulettePaused || RoulettePayload.Instance.IsRouletteClose)
        {
            UIManager.inst.toast.Show(Utils.XLAT(ROULETTE_CLOSED));
            return;
        }

        OperationTrace.TraceClickGetMoreButton(name);

        //Close popup
        OnCloseBtnClicked();
        //Go to top up
        Utils.ShowIAPStore();
    }

    public void OnCliamBtnClicked()
    {
        if (RoulettePayload.Instance.IsRoulettePaused || RoulettePayload.Instance.IsRouletteClose)
        {
            UIManager.inst.toast.Show(Utils.XLAT(ROULETTE_CLOSED));
            return;
        }

        type = CollectType.PAYMENT;
        CollectReward(CollectType.PAYMENT);
    }

    public void OnGotoBtnClicked()
    {
        if (RoulettePayload.Instance.IsRoulettePaused || RoulettePayload.Instance.IsRouletteClose)
        {
            UIManager.inst.toast.Show(Utils.XLAT(ROULETTE_CLOSED));
            return;
        }

        // Daily quests are refreshed on the server first. Only on success does this popup close
        // and open daily activities; on failure it stays open.
        RequestManager.inst.SendRequest("Quest:refreshDailyQuest", null, delegate (bool ret, object data) {
            if (ret)
            {
                OnCloseBtnClicked();
                // goto dailyActivies                
                UIManager.inst.OpenPopup("DailyActivy/DailyActiviesPopup", null);
            }
        });
    }

    public void OnCollectBtnClicked()
    {
        if (RoulettePayload.Instance.IsRoulettePaused || RoulettePayload.Instance.IsRouletteClose)
        {
            UIManager.inst.toast.Show(Utils.XLAT(ROULETTE_CLOSED));
            return;
        }

        type = CollectType.DAILY;
        CollectReward(CollectType.DAILY);       
    }

    /// <summary>
    /// Stores the type so the asynchronous callback knows which claim it answers; a second claim
    /// before the reply overwrites it.
    /// </summary>
    private void CollectReward(CollectType type)
    {
        this.type = type;

        int pamameterType = (int)type;
        RoulettePayload.Instance.SendGetTokenRequest(OnTokenRequestCallback, pamameterType);  
    }

    /// <summary>
    /// On failure nothing changes. The payment effect uses remainingGold from before InitData
    /// recomputes it, cast to int, so it shows the count just claimed. The daily path clears
    /// DailyClaimable so the redraw disables that claim button.
    /// </summary>
    void OnTokenRequestCallback(bool ret, object data)
    {
        if(ret)
        {
            if(type == CollectType.DAILY)
            {
                RoulettePayload.Instance.DailyClaimable = false;
                RoulettePayload.Instance.ShowCollectEffect(itemId, itemDailyNum);
            }
            else
            {
                RoulettePayload.Instance.ShowCollectEffect(itemId, (int)remainingGold);   
            }

            InitData();
            UpdateUI();

            // refresh data and UI on exchange popup
            if (collectCompleteHandler != null)
            {
                collectCompleteHandler();
            }
        }
    }

    /// <summary>
    /// Removes the tick handler so the closed popup stops updating its label.
    /// </summary>
    public override void OnClose(UIControler.UIParameter orgParam)
    {
        RemoveEventHandler();
    }

    public void OnCloseBtnClicked()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
