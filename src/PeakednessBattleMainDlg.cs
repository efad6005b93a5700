/*
 * Drives the event's main dialog. OnOpen subscribes to the per-second tick, item changes and
 * activity changes, requests event information and draws the UI at once; OnClose removes the same
 * three handlers. The information request's callback only sets _uiDirty, and Update redraws on the
 * next frame. Round entries are cloned once per dialog instance from the hidden _battleItem
 * template, and each second tick is forwarded to them. The buttons hand off to
 * PeakednessBattlePayload or open the kingdom rank dialog.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;
using DB;
using I2.Loc;

public class PeakednessBattleMainDlg : Dialog
{
    [SerializeField]
    UILabel _labelInformation;
    [SerializeField]
    UILabel _labelStatus;
    [SerializeField]
    UILabel _labelCurrencyCount;
    [SerializeField]
    UITexture _textureCurrency;
    [SerializeField]
    BattleItem _battleItem;
    [SerializeField]
    UIGrid _gridContainer;
    [SerializeField]
    UIScrollView _scrollView;
    [SerializeField]
    UILabel _labelEndTip;
    [SerializeField]
    GameObject _rootSupportTip;

    /// <summary>
    /// Set by the LoadInformation callback and consumed by Update, so a redraw happens at most once
    /// per frame.
    /// </summary>
    bool _uiDirty;
    /// <summary>
    /// Clones created by UpdateBattleItems; they are never cleared here, so later UpdateUI calls
    /// keep the first set.
    /// </summary>
    List<BattleItem> _allBattleItem = new List<BattleItem>();

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        Oscillator.Instance.secondEvent += OnSecondTick;
        DBManager.inst.DB_Item.onDataChanged += OnItemDataChagned;
        ActivityData.OnActivityDataChanged += OnActivityDataChagned;

        // The template itself stays hidden; only its clones are shown.
        _battleItem.gameObject.SetActive(false);

        // The callback only flags the dialog, and the redraw itself happens in Update.
        PeakednessBattlePayload.Instance.LoadInformation(() =>
        {
            _uiDirty = true;
        });
        // Draws right away with the data available now; the flag set by the callback causes a
        // second draw.
        UpdateUI();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        Oscillator.Instance.secondEvent -= OnSecondTick;
        DBManager.inst.DB_Item.onDataChanged -= OnItemDataChagned;
        ActivityData.OnActivityDataChanged -= OnActivityDataChagned;
    }

    public void Update()
    {
        if (_uiDirty)
        {
            _uiDirty = false;
            UpdateUI();
        }
    }

    protected void OnActivityDataChagned()
    {
        UpdateSupportTip();
    }

    protected void OnItemDataChagned(long id)
    {
        UpdateCurrencyCount();
    }

    protected PeakednessBattleActivityData ActivityData
    {
        get
        {
            return ActivityManager.Intance.PeakednessBattle;
        }
    }
    public void UpdateUI()
    {
        long kingdomCount = ActivityData.SignUpInformation.KingdomCount;
        _labelInformation.text = ScriptLocalization.GetWithPara("event_kingdom_conquest_kingdoms_registered_status", new Dictionary<string, string>() { { "0", kingdomCount.ToString() } });

        BuilderFactory.Instance.HandyBuild(_textureCurrency, PeakednessBattlePayload.Instance.CheerupShopCostItemImagePath);

        UpdateStatus();
        UpdateBattleItems();
        UpdateCurrencyCount();
        UpdateSupportTip();
    }

    protected void UpdateSupportTip()
    {
        bool bNeed = PeakednessBattlePayload.Instance.NeedSupportTip;
        _rootSupportTip.SetActive(bNeed);
    }

    protected void UpdateCurrencyCount()
    {
        _labelCurrencyCount.text = PeakednessBattlePayload.Instance.CheerupShopCostItemCurrentCount.ToString();
    }

    protected void UpdateStatus()
    {
        if (ActivityData.SignUpSucessed)
        {
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("0", PlayerData.inst.userData.world_id.ToString());
            _labelStatus.text = ScriptLocalization.GetWithPara("event_kingdom_conquest_slef_join", para);
        }
        else
        {
            _labelStatus.text = ColorConstant.FormatWithColor(ScriptLocalization.Get("event_kingdom_conquest_slef_cannot_join"), ColorConstant.Red);
        }
    }

    public void UpdateBattleItems()
    {
        // Guard that makes the build run once: once any item exists, later calls do nothing.
        if (_allBattleItem.Count > 0)
            return;

        RoundType[] roundTypes = ActivityManager.Intance.PeakednessBattle.AllRoundType;
        for (int index=0; index<roundTypes.Length; ++index)
        {
            RoundData roundData = ActivityManager.Intance.PeakednessBattle.GetRoundData(roundTypes[index]);
            // Rounds without data get no entry, so the grid can hold fewer items than
            // AllRoundType.
            if (roundData == null)
                continue;
            GameObject itemObject = GameObject.Instantiate(_battleItem.gameObject);
            itemObject.transform.SetParent(_gridContainer.transform, false);
            itemObject.transform.localScale = Vector3.one;
            itemObject.transform.localPosition = Vector3.zero;
            itemObject.SetActive(true);
            BattleItem item = itemObject.GetComponent<BattleItem>();
            item.SetData(roundData);
            _allBattleItem.Add(item);
        }
        // Repositioning after all clones are added lays the grid out once, and the scroll view is
        // reset to match it.
        _gridContainer.Reposition();
        _scrollView.ResetPosition();
    }

    protected void OnSecondTick(int delta)
    {
        // The end tip is shown only in the Finished state and is refreshed every second.
        if (ActivityData.CurrentState == PeakednessBattleActivityData.State.Finished)
        {
            _labelEndTip.text = ActivityData.StatusDescription;
            _labelEndTip.gameObject.SetActive(true);
        }
        else
        {
            _labelEndTip.gameObject.SetActive(false);
        }

        for (int index = 0; index < _allBattleItem.Count; ++index)
        {
            _allBattleItem[index].OnSecondTick(delta);
        }
    }

    public void OnButtonRankClicked()
    {
        UIManager.inst.OpenDlg("PeakednessBattle/PeakednessBattleKingdomRankDlg", null, true, true, true);
    }

    public void OnButtonSupportClicked()
    {
        // While the tip is visible, it clears the tip for the latest round, scanning AllRoundType
        // from the end, whose data is valid and whose battle is completed. It then refreshes the
        // tip. The cheer-up result is shown in both cases.
        if (_rootSupportTip.activeSelf)
        {
            RoundType[] allRoundType = ActivityData.AllRoundType;
            for (int i = allRoundType.Length - 1; i >= 0; i--)
            {
                var roundData = ActivityData.GetRoundData(allRoundType[i]);
                if (roundData != null && roundData.Valid && roundData.BattleCompleted)
                {
                    PeakednessBattlePayload.Instance.ClearSupportTip(allRoundType[i]);
                    break;
                }
            }
            UpdateSupportTip();
        }
        PeakednessBattlePayload.Instance.ShowCheerupResult();
    }

    public void OnButtonPlotClicked()
    {
        PeakednessBattlePayload.Instance.ShowPlogIntroductionPopup();
    }

    public void OnButtonShopClicked()
    {
        PeakednessBattlePayload.Instance.ShowCheerupShop();
    }

    public void OnPersonalRankClicked()
    {
        PeakednessBattlePayload.Instance.ShowLeaderboard();
    }
}
