using UnityEngine;
using UI;

/// <summary>
/// Result of a dragon knight arena fight ("DragonKnight/DragonKnightArenaResultPopup"), right after
/// the fight or from the arena history, opened with a DragonKnightPVPResultPopup.Parameter: both
/// fighters (damage, healing, result), the rounds fought and the player's arena score change.
/// Closing runs the parameter's callback, which goes on with the arena after a live fight.
/// </summary>
public class DragonKnightArenaResultPopup : Popup
{
    public DragonKnightPVPResultPanel sourcePanel;
    public DragonKnightPVPResultPanel targetPanel;
    public UILabel roundsLabel;
    public UILabel scoreLabel;

    private DragonKnightPVPResultPopup.Parameter _param;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        _param = orgParam as DragonKnightPVPResultPopup.Parameter;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        if (_param == null)
            return;
        if (_param.source != null && _param.sourceDK != null)
        {
            sourcePanel.SetData(_param.source, _param.sourceAlliance, _param.sourceDK, _param.sourceDamage, _param.sourceHeal, _param.score, _param.win);
        }
        if (_param.target != null && _param.targetDK != null)
        {
            targetPanel.SetData(_param.target, _param.targetAlliance, _param.targetDK, _param.targetDamage, _param.targetHeal, _param.oppScore, OpponentResult(_param.win));
        }
        roundsLabel.text = _param.totalRounds.ToString();
        // E.g. 1200 -> 1230 shows "1230 (+30)".
        long delta = _param.score - _param.oldSocre;
        scoreLabel.text = string.Format("{0} ({1}{2})", _param.score, delta >= 0 ? "+" : string.Empty, delta);
    }

    /// <summary>
    /// Result codes 0 loss, 1 win, 2 draw, seen from the other side.
    /// </summary>
    private static int OpponentResult(int win)
    {
        if (win == BattleManager.BATTLE_RESULT_LOST)
            return BattleManager.BATTLE_RESULT_WIN;
        if (win == BattleManager.BATTLE_RESULT_WIN)
            return BattleManager.BATTLE_RESULT_LOST;
        return win;
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    /// <summary>
    /// The callback runs once, however the popup closes.
    /// </summary>
    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        if (_param != null && _param.callback != null)
        {
            var callback = _param.callback;
            _param.callback = null;
            callback();
        }
    }
}
