/*
 * Renders one day card of the anniversary login calendar. The config group comes from
 * SuperLoginPayload.Instance.AnniversaryGroupType, which the owning popup sets in Init before it
 * calls UpdateUI. The card shows a month.day date counted from the payload's start time, the
 * reward icon, and at most one state overlay. The highlighted day label appears only on a
 * claimable day. The matched entry is cached for OnDailyCardPressed, which forwards it to
 * OnCardPressed unless the day cannot be claimed yet.
 */
using System;
using UnityEngine;
using UI;


public class FirstAnniversaryItemSlot : MonoBehaviour
{
    [SerializeField]
    int _currentDay;
    [SerializeField]
    UILabel _dayText;
    [SerializeField]
    UILabel _dayActivedText;
    [SerializeField]
    UILabel _dayDetailText;
    [SerializeField]
    UISprite _giftSprite;
    [SerializeField]
    GameObject _dailyCardClaimed;
    [SerializeField]
    GameObject _dailyCardExpired;
    [SerializeField]
    GameObject _dailyCardActived;

    public Action<SuperLoginMainInfo> OnCardPressed;

    SuperLoginMainInfo _mainInfo;

    public void UpdateUI()
    {
        var info = ConfigManager.inst.DB_SuperLoginMain.GetSuperLoginMainInfoListByGroup(SuperLoginPayload.Instance.AnniversaryGroupType);
        if (info != null)
        {
            // _currentDay is set in the inspector and picks this card's entry. If the list is
            // null, the previous entry stays.
            _mainInfo = info.Find(x => x.day == _currentDay);
        }
        if (_mainInfo == null)
        {
            return;
        }


        long time = SuperLoginPayload.Instance.StartTime;
        // Builds a month.day label by adding the slot's day offset to the start date.
        // Example: start 3.30 with slot 3 gives 4.1, since the month is carried over.
        DateTime slotDate = Utils.ServerTime2UTCDateTime(time).AddDays(_currentDay - 1);
        _dayDetailText.text = string.Format("{0}.{1}", slotDate.Month, slotDate.Day);
        
        // The gift sprite is optional on this card, so a missing sprite skips only the icon.
        if (_giftSprite != null)
        {
            _giftSprite.spriteName = _mainInfo.rewardIcon;
        }

        // Everything is reset before the switch, so only the current state's overlay is left
        // visible.
        NGUITools.SetActive(_dayActivedText.gameObject, false);
        NGUITools.SetActive(_dailyCardClaimed, false);
        NGUITools.SetActive(_dailyCardExpired, false);
        NGUITools.SetActive(_dailyCardActived, false);
        switch (_mainInfo.RewardState)
        {
            case SuperLoginPayload.DailyRewardState.HAS_GOT:
                NGUITools.SetActive(_dailyCardClaimed, true);
                break;
            case SuperLoginPayload.DailyRewardState.EXPIRED:
                NGUITools.SetActive(_dailyCardExpired, true);
                break;
            case SuperLoginPayload.DailyRewardState.CAN_GET:
                NGUITools.SetActive(_dailyCardActived, true);
                NGUITools.SetActive(_dayActivedText.gameObject, true);
                break;
        }
    }

    private int GetDay(long time)
    {
        // Returns the UTC day of the month for a server timestamp.
        DateTime dateTime = Utils.ServerTime2UTCDateTime(time);
        return dateTime.Day;
    }

    private int GetMonth(long time)
    {
        DateTime dateTime = Utils.ServerTime2UTCDateTime(time);
        return dateTime.Month;
    }

    public void OnDailyCardPressed()
    {
        // A CANT_GET day is ignored. A null entry still reaches the handler.
        if (_mainInfo != null && _mainInfo.RewardState == SuperLoginPayload.DailyRewardState.CANT_GET)
        {
            return;
        }
        if (OnCardPressed != null)
        {
            OnCardPressed(_mainInfo);
        }
    }
}
