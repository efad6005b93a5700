/*
 * Fills one row of a kingdom ranking list from a PeakednessBattleKingdomData and a rank supplied
 * by the caller, with labels and the alliance symbol.
 */
using UnityEngine;

public class PeakednessBattleKingdomRankItem : MonoBehaviour
{
    [SerializeField]
    private UILabel _labelRank;
    [SerializeField]
    private UILabel _labelKingdomId;
    [SerializeField]
    private UILabel _labelPlayerName;
    [SerializeField]
    private UILabel _labelAllianceName;
    [SerializeField]
    private UILabel _labelPower;
    [SerializeField]
    private UILabel _labelStatus;
    [SerializeField]
    private AllianceSymbol _allianceSymbol;

    private PeakednessBattleKingdomData _kingdomData;
    public void SetData(PeakednessBattleKingdomData kingdomData, int rank)
    {
        _kingdomData = kingdomData;
        _labelRank.text = rank.ToString();
        // The id is prefixed with "#", so kingdom 12 shows as "#12", and power gets thousands
        // separators.
        _labelKingdomId.text = string.Format("#{0}", _kingdomData.KingdomId);
        _labelPlayerName.text = _kingdomData.PlayerName;
        _labelAllianceName.text = _kingdomData.AllianceFullName;
        _labelPower.text = Utils.FormatThousands(_kingdomData.AlliancePower.ToString());
        _labelStatus.text = _kingdomData.Status;
        _allianceSymbol.SetSymbols(_kingdomData.AlilanceSymbolCode);
    }
}
