/*
 * Shows one alliance row in the ore distribution list (name, symbol, ore held, and score with its
 * gain per settlement period) and keeps at most one row highlighted through a shared static
 * reference.
 */
using UI;
using UnityEngine;

public class AllianceWarOreAllianceItem : MonoBehaviour
{
    public UILabel LabelName;
    public AllianceSymbol Symbol;
    public UILabel LabelOre;
    public UILabel LabelScore;
    public GameObject GoSelected;

    public AllianceWarRankItemData Data;

    public void SetData(AllianceWarRankItemData data)
    {
        Data = data;
        LabelName.text = data.AllianceName;
        Symbol.SetSymbols(data.AllianceSymbole);
        // While PeakednessBattle is open, score per ore is read from a different config key.
        string scoreKey = "alliance_warfare_score_per_ore";
        if (ActivityManager.Intance.PeakednessBattle.IsOpend)
        {
            scoreKey = "anniversary_2_alliance_warfare_score_per_ore";
        }
        double scorePerOre = ConfigManager.inst.DB_GameConfig.GetDoubleValue(scoreKey, 0);
        long scoreFreq = ConfigManager.inst.DB_GameConfig.GetLongValue("alliance_warfare_score_settlement_frequency", 0);

        var warState = ActivityManager.Intance.allianceWar.GetAllianceWarState();
        string deltaStr = string.Empty;
        if (warState != AllianceWarActivityData.AllianceWarState.Preparing)
        {
            // Outside preparation, for example Score 500, Ore 120, 0.5 per ore and frequency 60
            // give "500(+60/60" followed by the seconds text and ")".
            deltaStr = string.Format("{0}(+{1}/{2}{3})", 
                data.Score, 
                (long)(data.Ore * scorePerOre), 
                scoreFreq, 
                Utils.XLAT("id_sec"));
        }
        else
        {
            deltaStr = "0";
        }

        LabelScore.text = deltaStr;
        LabelOre.text = data.Ore.ToString();
    }

    /// <summary>
    /// Shared by every row so that Select can un-highlight the previous one.
    /// </summary>
    static AllianceWarOreAllianceItem selectedItem;

    public void Dispose()
    {
        selectedItem = null;
    }

    public void Select()
    {
        if (selectedItem != null && selectedItem != this)
        {
            Utils.SetActive(selectedItem.GoSelected, false);
        }

        Utils.SetActive(GoSelected, true);
        selectedItem = this;
    }
}
