/*
 * Fills one war log row from a LogData and keeps that data for later reading through Data. Every
 * label and flag is optional: a null reference is skipped, so one component can serve row layouts
 * that lack some of them.
 */
using UnityEngine;

/// <summary>
/// One war log row (alliance war, Merlin tower): who attacked whom, when, and whether the player's
/// side won.
/// </summary>
public class AllianceWarLogSlot : MonoBehaviour
{
    public UILabel allyName;
    public UILabel enemyName;
    public UILabel result;
    public UILabel time;
    public UILabel description;
    public GameObject winFlag;
    public GameObject loseFlag;

    private AllianceWarManager.LogData _data;

    public AllianceWarManager.LogData Data
    {
        get { return _data; }
    }

    public void Setup(AllianceWarManager.LogData data)
    {
        _data = data;
        // A null log is stored but leaves the labels as they were.
        if (data == null)
            return;
        AllianceWarManager.LogData.AllianceWarPlayerData ally = data.ally;
        AllianceWarManager.LogData.AllianceWarPlayerData enemy = data.enemy;
        if (allyName != null)
            allyName.text = FormatName(ally);
        if (enemyName != null)
            enemyName.text = FormatName(enemy);
        bool win = data.isAllyWin;
        if (result != null)
        {
            result.text = Utils.XLAT(win ? "id_victory" : "id_defeat");
            result.color = win ? Color.green : Color.red;
        }
        if (winFlag != null)
            winFlag.SetActive(win);
        if (loseFlag != null)
            loseFlag.SetActive(!win);
        if (time != null)
            time.text = Utils.FormatTimeYYYYMMDDHHMMSS(data.endTime, "-");
        if (description != null)
            description.text = Utils.XLAT(data.isStarter ? "alliance_war_log_you_attacked" : "alliance_war_log_you_were_attacked");
    }

    /// <summary>
    /// The tag goes in brackets before the name when there is one, e.g. tag ABC and name Rex give
    /// (ABC)Rex; a null player gives an empty string.
    /// </summary>
    static string FormatName(AllianceWarManager.LogData.AllianceWarPlayerData player)
    {
        if (player == null)
            return string.Empty;
        if (string.IsNullOrEmpty(player.allianceTag))
            return player.name;
        return string.Format("({0}){1}", player.allianceTag, player.name);
    }
}
