/*
 * Shows one alliance of the war ranking from an AllianceWarRankItemData, skipping any unset label,
 * and marks the player's own alliance. SetGotoButtonEnabled sets the goto button's visibility on
 * its own. A tap on that button asks AllianceWarPayload for the alliance's member track.
 */
using UnityEngine;

/// <summary>
/// One alliance row of the alliance war briefing: rank, alliance symbol and name, kingdom, leader,
/// members, power and score; alliances of other kingdoms offer a button to track their members.
/// </summary>
public class AllianceWarRankItem : MonoBehaviour
{
    public UILabel rank;
    public AllianceSymbol symbol;
    public UILabel allianceName;
    public UILabel kingdom;
    public UILabel leaderName;
    public UILabel memberCount;
    public UILabel power;
    public UILabel score;
    public UIButton gotoButton;
    public GameObject myAllianceFlag;

    private AllianceWarRankItemData _data;
    private UITable _container;

    public void SetData(AllianceWarRankData rankData, AllianceWarRankItemData data, UITable container)
    {
        _data = data;
        _container = container;
        // With null data the row keeps its old text, and the goto button does nothing.
        if (data == null)
            return;
        if (rank != null)
            rank.text = data.Rank > 0 ? data.Rank.ToString() : "~";
        if (symbol != null)
            symbol.SetSymbols(data.AllianceSymbole);
        if (allianceName != null)
            allianceName.text = data.AllianceName;
        if (kingdom != null)
            kingdom.text = string.Format("{0} #{1}", Utils.XLAT("id_kingdom"), data.Kingdom);
        if (leaderName != null)
            leaderName.text = data.LeaderName;
        if (memberCount != null)
            memberCount.text = string.Format("{0}/{1}", data.MemberCount, data.MaxMemberCount);
        if (power != null)
            power.text = Utils.FormatThousands(data.Power.ToString());
        if (score != null)
            score.text = Utils.FormatThousands(data.Score.ToString());
        if (myAllianceFlag != null)
            myAllianceFlag.SetActive(data.AllianceId == PlayerData.inst.allianceId);
    }

    public void SetGotoButtonEnabled(bool enabled)
    {
        if (gotoButton != null)
            gotoButton.gameObject.SetActive(enabled);
    }

    public void OnGotoButtonClick()
    {
        if (_data != null)
            AllianceWarPayload.Instance.ShowAllianceTrack(_data.AllianceId);
    }
}
