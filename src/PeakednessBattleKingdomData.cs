/*
 * Holds one kingdom row of the event ranking, filled by Decode from a server Hashtable, and
 * formats it for display. Status turns the phase and rank from the nested phase_rank table into a
 * localized, colored line. Rank 1 means advancing to the next round, or final victory in the
 * finals. Any other nonzero rank means being eliminated in that round. Rank 0 in a known phase
 * gives an empty string, and an unknown or unset phase shows the preparing-match text.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DB;
using I2.Loc;

public class PeakednessBattleKingdomData
{
    public long KingdomId;
    /// <summary>
    /// These protected fields are set only by Decode here and reach callers through the formatting
    /// properties.
    /// </summary>
    protected string AllianceLeaderName;
    protected string KingName;
    protected string AllianceName;
    protected string AllianceTag;
    public long AlilanceSymbolCode;
    public long AlliancePower;
    protected string Phase;
    protected long Rank;

    public string AllianceFullName
    {
        get
        {
            return string.Format("({0}){1}", AllianceTag, AllianceName);
        }
    }

    public string Status
    {
        get
        {
            // Phase stays null until phase_rank supplies one, and a null string falls through to
            // the default case.
            switch (Phase)
            {
                case "preliminaries":
                    // For example, preliminaries with rank 1 names the quarter finals as the next
                    // round in green. Rank 3 names the preliminaries as the round lost, in red.
                    if (Rank == 1)
                        return ColorConstant.FormatWithColor(ScriptLocalization.GetWithPara("event_kingdom_conquest_advancing_subtitle", new Dictionary<string, string>() { { "0", PeakednessBattlePayload.Instance.GetRoundName(RoundType.QuarterFinals) } }), ColorConstant.Green);
                    else if (Rank != 0)
                        return ColorConstant.FormatWithColor(ScriptLocalization.GetWithPara("event_kingdom_conquest_eliminated_subtitle", new Dictionary<string, string>() { { "0", PeakednessBattlePayload.Instance.GetRoundName(RoundType.Preliminaries) } }), ColorConstant.Red);
                    break;

                case "quarter_finals":
                    if (Rank == 1)
                        return ColorConstant.FormatWithColor(ScriptLocalization.GetWithPara("event_kingdom_conquest_advancing_subtitle", new Dictionary<string, string>() { { "0", PeakednessBattlePayload.Instance.GetRoundName(RoundType.SemiFinals) } }), ColorConstant.Green);
                    else if (Rank != 0)
                        return ColorConstant.FormatWithColor(ScriptLocalization.GetWithPara("event_kingdom_conquest_eliminated_subtitle", new Dictionary<string, string>() { { "0", PeakednessBattlePayload.Instance.GetRoundName(RoundType.QuarterFinals) } }), ColorConstant.Red);
                    break;

                case "semi_finals":
                    if (Rank == 1)
                        return ColorConstant.FormatWithColor(ScriptLocalization.GetWithPara("event_kingdom_conquest_advancing_subtitle", new Dictionary<string, string>() { { "0", PeakednessBattlePayload.Instance.GetRoundName(RoundType.Finals) } }), ColorConstant.Green);
                    else if (Rank != 0)
                        return ColorConstant.FormatWithColor(ScriptLocalization.GetWithPara("event_kingdom_conquest_eliminated_subtitle", new Dictionary<string, string>() { { "0", PeakednessBattlePayload.Instance.GetRoundName(RoundType.SemiFinals) } }), ColorConstant.Red);
                    break;

                // Finals have no next round, so both texts are fetched without a round-name
                // parameter.
                case "finals":
                    if (Rank == 1)
                        return ColorConstant.FormatWithColor(ScriptLocalization.Get("event_kingdom_conquest_final_victory"), ColorConstant.Green);
                    else if (Rank != 0)
                        return ColorConstant.FormatWithColor(ScriptLocalization.Get("event_kingdom_conquest_final_eliminated"), ColorConstant.Red);
                    break;

                default:
                    return ScriptLocalization.Get("event_kingdom_conquest_preparing_match");
            }

            // Reached only for a known phase with rank 0, where no result is shown yet.
            return string.Empty;
        }
    }

    public string PlayerName
    {
        get
        {
            // An empty or missing king name is replaced by a localized no-king text.
            if (string.IsNullOrEmpty(KingName))
                return ScriptLocalization.Get("event_kingdom_conquest_no_king_right_now");
            else
                return KingName;
        }
    }

    /// <summary>
    /// data.ContainsKey is called directly, so data must not be null. When phase_rank is missing or
    /// not a Hashtable, Phase and Rank keep their previous values.
    /// </summary>
    public void Decode(Hashtable data)
    {
        DatabaseTools.UpdateData(data, "world_id", ref KingdomId);
        DatabaseTools.UpdateData(data, "alliance_leader_name", ref AllianceLeaderName);
        DatabaseTools.UpdateData(data, "king_name", ref KingName);
        DatabaseTools.UpdateData(data, "alliance_name", ref AllianceName);
        DatabaseTools.UpdateData(data, "alliance_tag", ref AllianceTag);
        DatabaseTools.UpdateData(data, "symbol_code", ref AlilanceSymbolCode);
        DatabaseTools.UpdateData(data, "power", ref AlliancePower);

        if (data.ContainsKey("phase_rank"))
        {
            var phaseRank = data["phase_rank"] as Hashtable;
            if (phaseRank != null)
            {
                DatabaseTools.UpdateData(phaseRank, "phase", ref Phase);
                DatabaseTools.UpdateData(phaseRank, "rank", ref Rank);
            }
        }
    }
}
