/*
 * Holds one jackpot winner entry, filled from the server's top list and shown as a ranking row.
 */
using UnityEngine;
using Newtonsoft.Json;

public class JackpotRankInfo
{
    public string winner;
    public string winnerAllianceAcronym;
    public string winnerPortrait;
    public string winnerImage;
    public long winnerLordTitleId;
    public long winnerUid;
    public long winTime;
    public long winnerKingdom;
    public long winGoldAmount;
}
