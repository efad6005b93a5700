/*
 * Fills a set of labels with one alliance's group data. SetData stores the record and redraws at
 * once, and a null record leaves the labels as they were.
 */
using UI;
using UnityEngine;

public class PeakednessBattleAllianceView : MonoBehaviour
{
    [SerializeField]
    private UILabel _labelKingdom;
    [SerializeField]
    private UILabel _labelKingName;
    [SerializeField]
    private UILabel _labelLeaderName;
    [SerializeField]
    private UILabel _labelLanguage;
    [SerializeField]
    private UILabel _labelMemberCount;
    [SerializeField]
    private UILabel _labelPower;
    [SerializeField]
    private UILabel _labelAllianceName;

    private PeakednessBattleGroupAllianceData _groupAllianceData;

    public void SetData(PeakednessBattleGroupAllianceData groupAllianceData)
    {
        _groupAllianceData = groupAllianceData;
        UpdateUI();
    }

    private void UpdateUI()
    {
        if (_groupAllianceData == null)
        {
            return;
        }

        // Kingdom is shown as "#" plus the world id, e.g. world 12 gives "#12".
        _labelKingdom.text = string.Format("#{0}", _groupAllianceData.worldId);

        _labelKingName.text = _groupAllianceData.kingName;
        // The king-name label's parent is hidden when the king name is null or empty, so no blank
        // row is shown.
        _labelKingName.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(_groupAllianceData.kingName));
        _labelLanguage.text = _groupAllianceData.AllianceLanguage;
        _labelMemberCount.text = string.Format("{0}/{1}", _groupAllianceData.allianceMemberCount, _groupAllianceData.allianceTotalMemberCount);
        _labelPower.text = _groupAllianceData.alliancePower.ToString();
        // Tag and name are joined as "(TAG)Name", e.g. tag ABC and name Wolves give "(ABC)Wolves".
        _labelAllianceName.text = string.Format("({0}){1}", _groupAllianceData.allianceTag, _groupAllianceData.allianceName);
        _labelLeaderName.text = _groupAllianceData.allianceLeaderName;
    }
}
