/*
 * Shows the winner and loser names of a stored battle; OnView reopens the full battle result popup
 * with the same parameter.
 */
using UnityEngine;
using UI;

public class DungeonMopupPVPRenderer : MonoBehaviour
{
    public UILabel _winnerName;
    public UILabel _loserName;

    private DragonKnightPVPResultPopup.Parameter _param;

    public void SetData(DragonKnightPVPResultPopup.Parameter param)
    {
        _param = param;
        // A lost result means the target won, so the names swap; any other result counts the
        // source as the winner.
        if(param.win == BattleManager.BATTLE_RESULT_LOST)
        {
            _winnerName.text = param.target.userName_Alliance_Name;
            _loserName.text = param.source.userName_Alliance_Name;
        }
        else
        {
            _winnerName.text = param.source.userName_Alliance_Name;
            _loserName.text = param.target.userName_Alliance_Name;
        }
    }

    public void OnView()
    {
        UIManager.inst.OpenPopup("DragonKnight/DragonKnightPVPResultPopup", _param);
    }
}
