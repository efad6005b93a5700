/*
 * Runs the daily-delivery building for month cards and subscriptions. When the in-app store is
 * enabled, InitBuilding hooks selection, month-card updates and subscription updates into
 * CheckState. When it is disabled, both hints are hidden and nothing is subscribed. CheckState
 * prefers a collect hint over an activate hint. OpenMonthCard uses a similar priority to choose
 * between the month card popup and the subscription flow, and AddActionButton builds the touch
 * circle.
 */
using DB;
using UnityEngine;

public class BuildingControllerDock : BuildingControllerNew
{
    /// <summary>
    /// Hint asking the player to activate a month card.
    /// </summary>
    public GameObject activehint;
    /// <summary>
    /// Hint that a month card or subscription reward can be collected.
    /// </summary>
    public GameObject collecthint;
    
    public override void InitBuilding()
    {
        base.InitBuilding();

        // Selection and both update listeners are attached only in this branch. Without the store,
        // clicking does not open the circle.
        if (Utils.IsIAPStoreEnabled)
        {
            onBuildingSelected += OnBuildingSelected;
            CheckState();
			
            DBManager.inst.DB_MonthCard.onDataUpdated += OnDBChanged;
            SubscriptionEvents.updateEvent.AddListener(CheckState);
        }
        else
        {
            activehint.SetActive(false);
            collecthint.SetActive(false);
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        onBuildingSelected -= OnBuildingSelected;
        DBManager.inst.DB_MonthCard.onDataUpdated -= OnDBChanged;
        SubscriptionEvents.updateEvent.RemoveListener(CheckState);
    }

    /// <summary>
    /// Month-card updates for other players are ignored.
    /// </summary>
    private void OnDBChanged(long uid)
    {
        if (uid == PlayerData.inst.uid)
            CheckState();
    }
    
    /// <summary>
    /// Both hints are reset first, and collecting wins over activating. A collectible subscription
    /// with an expired card shows collecthint. Nothing to collect with an expired card shows
    /// activehint. An active card with nothing to collect shows neither.
    /// </summary>
    private void CheckState()
    {
        activehint.SetActive(false);
        collecthint.SetActive(false);
        var monthCard = DBManager.inst.DB_MonthCard.Get(PlayerData.inst.uid);
        bool active = IsMonthCardActive();
        var subscriptionIsActive = SubscriptionSystem.Instance.IsActive();

        bool canCollect = IsMonthCardCanCollect();
        var subscriptionCanCollect = SubscriptionSystem.Instance.CanCollect();

        if (canCollect || subscriptionCanCollect)
            collecthint.SetActive(true);
        else if (!active)
            activehint.SetActive(true);
    }
    
    /// <summary>
    /// The card counts as active only while the server's UpdateTime is strictly before
    /// expiration_date, so equal times count as expired.
    /// </summary>
    private bool IsMonthCardActive()
    {
        MonthCardData data = DBManager.inst.DB_MonthCard.Get(PlayerData.inst.uid);
        bool isValid = NetServerTime.inst.UpdateTime < data.expiration_date;
        return isValid;
    }

    /// <summary>
    /// The card is collectible when it is active and its last award was not given on the server's
    /// current day.
    /// </summary>
    private bool IsMonthCardCanCollect()
    {
        MonthCardData data = DBManager.inst.DB_MonthCard.Get(PlayerData.inst.uid);
        bool isReadyCollect = IsMonthCardActive();
        bool isToday = NetServerTime.inst.IsToday(data.last_award_time);
        return isReadyCollect && (!isToday);
    }
    
    private void OnBuildingSelected()
    {
        CitadelSystem.inst.OpenTouchCircle();
    }

    /// <summary>
    /// After the analytics event outside the editor and the sound, with subscriptions open the
    /// order is: collectible card opens the popup; collectible subscription starts the subscription
    /// flow; inactive card opens the popup; inactive subscription starts the flow. If everything is
    /// active with nothing to collect, nothing opens. The click is traced in every case.
    /// </summary>
    public void OpenMonthCard()
    {
        if (!Application.isEditor)
        {
            BIClick click = new BIClick();
            click.key = "monthcard";
            click.value = "click";
            BIFormat format = new BIFormat();
            format.d_c1 = click;
            Ixnelix.IxnelixBi.Instance.TraceEvent("clickbuilding", Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(format));
        }
        AudioManager.Instance.StopAndPlaySound("sfx_city_click_signin_rewards");

        if (SubscriptionSystem.Instance.OpenSubscribe)
        {
            var monthCardIsActive = IsMonthCardActive();
            var subscriptionIsActive = SubscriptionSystem.Instance.IsActive();

            bool canCollect = IsMonthCardCanCollect();
            var subscriptionCanCollect = SubscriptionSystem.Instance.CanCollect();

            if (canCollect)
            {
                ShowMonthCard();
            }
            else if (subscriptionCanCollect)
            {
                SubscriptionSystem.Instance.Start();
            }
            else if (!monthCardIsActive)
            {
                ShowMonthCard();
            }
            else if (!subscriptionIsActive)
            {
                SubscriptionSystem.Instance.Start();
            }
        }
        else
        {
            ShowMonthCard();
        }
        OperationTrace.TraceClick(ClickArea.MonthCardOutSide);
    }

    private void ShowMonthCard()
    {
        Utils.ShowMonthCardPopup();
    }
   
    /// <summary>
    /// The month card button is always added. The subscription button is added only when
    /// subscriptions are open on the Google Play channel, and its icon and text key come from
    /// SubscriptionSystem.
    /// </summary>
    public override void AddActionButton(ref System.Collections.Generic.List<CityCircleBtnPara> ftl)
    {
        AudioManager.Instance.PlaySound("sfx_city_click_tavern", false);

        CityTouchCircle.Instance.Title = Utils.XLAT("daily_delivery_building_name");
        var para = new CityCircleBtnPara(
            AtlasType.Gui_2,
            "icon_month_card",
            "id_daily_delivery",
            new EventDelegate(() =>
            {
                ShowMonthCard();
            }),
            true);

        ftl.Add(para);

        if (SubscriptionSystem.Instance.OpenSubscribe && CustomDefine.Channel == CustomDefine.ChannelEnum.GooglePlay)
        {
            para = new CityCircleBtnPara(
                AtlasType.Gui_2,
                SubscriptionSystem.Instance.CircleMenuIcon,
                SubscriptionSystem.Instance.CircleMenuTextKey,
                new EventDelegate(() =>
                {
                    SubscriptionSystem.Instance.Start();
                }),
                true
            );

            ftl.Add(para);
        }
    }
}
