/*
 * Shows a duel result from a Parameter. Each fighter's panel gets its user, alliance, knight,
 * damage, heal and score; the rounds label gets the count; and the result label gets a win, draw
 * or fail text. The target panel receives the result flipped by OpponentResult. The compare button
 * copies both sides' equipment and talents into a comparison popup, and closing runs the stored
 * callback once.
 */
using System;
using System.Collections.Generic;
using DB;
using Newtonsoft.Json;
using UI;

/// <summary>
/// Result of a dragon knight duel in the dungeon (or from the auto-clear history): both fighters
/// with their damage and healing, the winner and the rounds fought; the comparison button shows
/// both knights' equipment, talents and benefits side by side.
/// The parameter is also the saved form of duel and arena histories.
/// </summary>
public class DragonKnightPVPResultPopup : Popup
{
    public class Parameter : PopupParameter
    {
        public UserData source;
        public AllianceData sourceAlliance;
        public DragonKnightData sourceDK;
        public List<InventoryItemData> sourceEquipments = new List<InventoryItemData>();
        public int sourceHeal;
        public int sourceDamage;
        public int sourceTalent1;
        public int sourceTalent2;
        public int sourceTalent3;

        public UserData target;
        public AllianceData targetAlliance;
        public DragonKnightData targetDK;
        public List<InventoryItemData> targetEquipments = new List<InventoryItemData>();
        public int targetHeal;
        public int targetDamage;
        public int targetTalent1;
        public int targetTalent2;
        public int targetTalent3;

        /// <summary>
        /// 0 lost, 1 won, 2 draw.
        /// </summary>
        public int win;
        public int totalRounds;
        public long oldSocre;
        /// <summary>
        /// score goes to the source panel and oppScore to the target panel.
        /// </summary>
        public long score;
        public long oppScore;
        public bool isArena;
        /// <summary>
        /// Server time of the fight.
        /// </summary>
        public int time;

        /// <summary>
        /// JsonIgnore keeps the delegate out of serialized histories.
        /// </summary>
        [JsonIgnore]
        public Action callback;
    }

    public DragonKnightPVPResultPanel sourcePanel;
    public DragonKnightPVPResultPanel targetPanel;
    public UILabel resultLabel;
    public UILabel roundsLabel;

    private Parameter _param;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        // Null for any other parameter type; OnShow and OnCompareBtnPressed then do nothing.
        _param = orgParam as Parameter;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        if (_param == null)
            return;
        // A side missing its user or its knight leaves its panel unchanged.
        if (_param.source != null && _param.sourceDK != null)
            sourcePanel.SetData(_param.source, _param.sourceAlliance, _param.sourceDK, _param.sourceDamage, _param.sourceHeal, _param.score, _param.win);
        if (_param.target != null && _param.targetDK != null)
            targetPanel.SetData(_param.target, _param.targetAlliance, _param.targetDK, _param.targetDamage, _param.targetHeal, _param.oppScore, OpponentResult(_param.win));
        if (roundsLabel != null)
            roundsLabel.text = _param.totalRounds.ToString();
        if (resultLabel != null)
        {
            // Any value other than win or draw, including lost, shows the fail text.
            if (_param.win == BattleManager.BATTLE_RESULT_WIN)
                resultLabel.text = Utils.XLAT("dragon_knight_pvp_success");
            else if (_param.win == BattleManager.BATTLE_RESULT_DRAW)
                resultLabel.text = Utils.XLAT("dragon_knight_pvp_draw");
            else
                resultLabel.text = Utils.XLAT("dragon_knight_pvp_fail");
        }
    }

    /// <summary>
    /// Swaps win and lost so the target panel shows the opponent's view; draw and any other value
    /// pass through unchanged.
    /// </summary>
    private static int OpponentResult(int win)
    {
        if (win == BattleManager.BATTLE_RESULT_LOST)
            return BattleManager.BATTLE_RESULT_WIN;
        if (win == BattleManager.BATTLE_RESULT_WIN)
            return BattleManager.BATTLE_RESULT_LOST;
        return win;
    }

    public void OnCompareBtnPressed()
    {
        if (_param == null || _param.sourceDK == null || _param.targetDK == null)
            return;
        DragonKnightPVPComparisonPopup.Parameter compare = new DragonKnightPVPComparisonPopup.Parameter();
        compare.source = _param.source;
        compare.sourceAlliance = _param.sourceAlliance;
        compare.sourceDK = _param.sourceDK;
        // The equipment lists are passed by reference, so the comparison popup works on the same
        // list objects.
        compare.sourceEquipments = _param.sourceEquipments;
        compare.sourceTalent1 = _param.sourceTalent1;
        compare.sourceTalent2 = _param.sourceTalent2;
        compare.sourceTalent3 = _param.sourceTalent3;
        compare.target = _param.target;
        compare.targetAlliance = _param.targetAlliance;
        compare.targetDK = _param.targetDK;
        compare.targetEquipments = _param.targetEquipments;
        compare.targetTalent1 = _param.targetTalent1;
        compare.targetTalent2 = _param.targetTalent2;
        compare.targetTalent3 = _param.targetTalent3;
        UIManager.inst.OpenPopup("DragonKnight/DragonKnightPVPComparisonPopup", compare);
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        if (_param != null && _param.callback != null)
        {
            // Clearing the field before invoking makes the callback run only once, even if OnClose
            // runs again.
            Action callback = _param.callback;
            _param.callback = null;
            callback();
        }
    }
}
