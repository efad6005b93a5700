/*
 * Shows the celebration contribution rankings in two tabs, this week and history, each backed by
 * its own page container. Opening subscribes to the button bar, localises the titles and selects
 * the week tab; closing unsubscribes and hides both pages.
 */
using UnityEngine;
using DB;
using UI;
using UnityEngine.UI;
using I2.Loc;

public class ValhallaAllianceCelebrationRankPopup : Popup
{
    private const string WEEK = "id_this_week";
    private const string HISTORY = "id_history";
    private const string RANK = "alliance_hero_hall_contributions_rankings_name";

    public UILabel title;
    public UILabel currentTabLabel;
    public UILabel historyTabLabel;
    public UILabel weekPreLabel;
    public UILabel historyPreLabel;
    public UIButtonBar buttonBar;
    public CelebrationRankPageContainer weekRank;
    public CelebrationRankPageContainer historyRank;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        buttonBar.OnSelectedHandler += OnToggleButtonClicked;
        UpdateUI();
    }

    private void UpdateUI()
    {
        title.text = ScriptLocalization.Get(RANK, true);
        // The same localised text labels both the tab button and its page header.
        currentTabLabel.text = weekPreLabel.text = ScriptLocalization.Get(WEEK, true);
        historyTabLabel.text = historyPreLabel.text = ScriptLocalization.Get(HISTORY, true);
        SetFirstDefaultSelect();
    }

    void SetFirstDefaultSelect()
    {
        buttonBar.SelectedIndex = 0;
    }

    public void OnToggleButtonClicked(int index)
    {
        // Each case hides the other page before showing its own, so only one page is active;
        // indices other than 0 and 1 change nothing.
        switch (index)
        {
            case 0:
                historyRank.Hide();
                weekRank.Show(RankType.Week);
                break;
            case 1:
                weekRank.Hide();
                historyRank.Show(RankType.History);
                break;
        }
    }

    public void OnCloseBtnClicked()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        buttonBar.OnSelectedHandler -= OnToggleButtonClicked;
        weekRank.Hide();
        historyRank.Hide();
    }
}
