/*
 * Shows the final results of a second-year championship as a row of slot cards for the index set
 * by SetIndex. The first Show subscribes to payload updates and fetches king data, and each update
 * fills the cards. Dispose unsubscribes, clears the cards and lets the next Show fetch again.
 */
using UnityEngine;

public class Anniversary2YearKingOverArena : MonoBehaviour
{
    public Anniversary2YearKingItem[] kings;
    private bool _isDesroy = false;

    private bool _isInit = false;
    /// <summary>
    /// Stays -1 until SetIndex is called before Show.
    /// </summary>
    private long _index = -1;

    public void SetIndex(long index)
    {
        _index = index;
    }
    public void Show()
    {
        Utils.SetActive(gameObject, true);
        // Subscription and fetch happen once until Dispose resets _isInit; Hide only deactivates
        // and keeps the subscription.
        if (!_isInit)
        {
            _isInit = true;
            AddEventHandler();
            Anniversary2YearKingsPayload.Instance.FetchKingsData(_index);
        }
    }

    public void Hide()
    {
        Utils.SetActive(gameObject, false);
    }
    public void Dispose()
    {
        RemoveEventHandler();
        _isInit = false;
    }

    private void UpdateUI()
    {
        if (_isDesroy)
        {
            return;
        }
        for (int i = 0; i < kings.Length; i++)
        {
            AnniversaryManager.AnniversarySlotData sData = Anniversary2YearKingsPayload.Instance.GetSlotData(i + 1, _index);
            AnniversaryChampionMainInfo mData = ConfigManager.inst.DB_AnniversaryChampionMain.GetData((i + 1).ToString());
            // Only cards with both slot data and a config row are updated; the others keep what
            // they showed before.
            if (sData != null && mData != null)
            {
                kings[i].SetIndex(_index);
                kings[i].SetData(sData, mData);
            }
        }
    }

    public void OnShowLeaderBorad()
    {
        RankBoardDlg.Parameter param = new RankBoardDlg.Parameter();
        param.LeaderBoardType = RankBoardDlg.LeaderBoardType.Kingdom;
        ValhallaPayload.Instance.OpenValhallaFunction("LeaderBoard/LeaderRankBoardDlg", param);
    }

    private void OnDestroy()
    {
        _isDesroy = true;
    }

    private void AddEventHandler()
    {
        Anniversary2YearKingsPayload.Instance.OnDataUpdate += UpdateUI;
    }

    private void RemoveEventHandler()
    {
        Anniversary2YearKingsPayload.Instance.OnDataUpdate -= UpdateUI;
        for (int i = 0; i < kings.Length; i++)
        {
            kings[i].Clear();
        }
    }
}
