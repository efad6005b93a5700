/*
 * Fills the fallen-knight rewards help text with one line per configured knight. Each line gives
 * the NPC's localised name and its score. The lines are inserted into a localised template and the
 * table is laid out again.
 */
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

public class FallenKnightRewardsHelpPopup : Popup
{
    public UIScrollView scrollView;
    public UITable table;
    public UILabel helpInfoLable;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        ShowRewardsHelpInfo();
    }

    public void ShowRewardsHelpInfo()
    {
        List<FallenKnightMainInfo> manInfoList = ConfigManager.inst.DB_FallenKnightMain.GetFallenKnightMainList();
        string content = string.Empty;
        string name = string.Empty;
        for (int i = 0; i < manInfoList.Count; ++i)
        {
            long npcId = 0;
            // The NPC id is held as text in the config and converted to a long here before the
            // lookup.
            DatabaseTools.UpdateData(manInfoList[i].NpcId, ref npcId);

            NPC_Info data = ConfigManager.inst.DB_NPC.GetData(npcId);
            if (data != null)
            {
                name = Utils.XLAT(data.name);
            }
            // Each line reads like "Name--500" followed by a newline. The whole block goes into
            // slot {0} of the help template.
            content += string.Format("{0}--{1}", name, manInfoList[i].Score);
            content += "\n";
        }
        helpInfoLable.text = string.Format(Utils.XLAT("help_event_fallen_knight_rewards_description"), content);
        Reposition();
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    private void Reposition()
    {
        table.repositionNow = true;
        table.Reposition();
        scrollView.ResetPosition();

        // Turning the object off and on again re-runs the OnDisable and OnEnable handlers of the
        // scroll view's components after the layout has changed.
        scrollView.gameObject.SetActive(false);
        scrollView.gameObject.SetActive(true);
    }
}
