/*
 * Renders one day card of the Christmas login calendar. UpdateUI finds the config entry whose day
 * equals currentDay in the "super_log_in_christmas" group, then fills both day labels and the gift
 * icon. It switches between the normal layout and the day-25 layout, and shows at most one
 * reward-state overlay. The entry it finds is cached, so OnDailyCardPressed can pass it to the
 * handler that the owning popup attached.
 */
using System;
using UnityEngine;
using UI;

[ExecuteInEditMode]
public class ChristmasEveItemSlotRenderer : MonoBehaviour
{
    public int currentDay;
    public UILabel dayText;
    public UILabel dayGhostingText;
    public UISprite giftSprite;
    public GameObject dailyCardClaimed;
    public GameObject dailyCardExpired;
    public GameObject dailyCardActived;

    public GameObject normalDayNode;
    public GameObject eveDayNode;

    public Action<SuperLoginMainInfo> onDailyCardPressed;

    SuperLoginMainInfo _mainInfo;

    public void UpdateUI()
    {
        var info = ConfigManager.inst.DB_SuperLoginMain.GetSuperLoginMainInfoListByGroup("super_log_in_christmas");
        if (info != null)
        {
            // If the group list is null, _mainInfo keeps whatever an earlier call found.
            _mainInfo = info.Find(x => x.day == currentDay);
        }
        if (_mainInfo == null)
        {
            return;
        }

        dayText.text = dayGhostingText.text = _mainInfo.day.ToString();
        giftSprite.spriteName = _mainInfo.rewardIcon;

        NGUITools.SetActive(normalDayNode, _mainInfo.day != 25);
        NGUITools.SetActive(eveDayNode, _mainInfo.day == 25);

        // All overlays are hidden first, so a state change between calls leaves no stale overlay
        // behind. CANT_GET, and any state the switch does not list, shows no overlay at all.
        NGUITools.SetActive(dailyCardClaimed, false);
        NGUITools.SetActive(dailyCardExpired, false);
        NGUITools.SetActive(dailyCardActived, false);
        switch (_mainInfo.RewardState)
        {
            case SuperLoginPayload.DailyRewardState.HAS_GOT:
                NGUITools.SetActive(dailyCardClaimed, true);
                break;
            case SuperLoginPayload.DailyRewardState.EXPIRED:
                NGUITools.SetActive(dailyCardExpired, true);
                break;
            case SuperLoginPayload.DailyRewardState.CAN_GET:
                NGUITools.SetActive(dailyCardActived, true);
                break;
        }
    }

    public void OnDailyCardPressed()
    {
        // Only a known CANT_GET day is blocked. A card whose entry was never found still calls the
        // handler, passing null.
        if (_mainInfo != null && _mainInfo.RewardState == SuperLoginPayload.DailyRewardState.CANT_GET)
        {
            return;
        }
        if (onDailyCardPressed != null)
        {
            onDailyCardPressed(_mainInfo);
        }
    }
}
