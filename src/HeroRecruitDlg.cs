using DB;
using UI;
using UnityEngine;

/// <summary>
/// The hero temple's recruit screen: the gold (legend) summon slot with its single and ten-draw
/// prices. The opener loads the temple info first; the slot is refreshed whenever the player's
/// items change, since its prices are coloured by what the player can afford.
/// </summary>
public class HeroRecruitDlg : Dialog
{
    public HeroRecruitSlotGold goldSlot;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        UpdateUI();
        DBManager.inst.DB_Item.onDataChanged += OnItemDataChanged;
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        DBManager.inst.DB_Item.onDataChanged -= OnItemDataChanged;
    }

    void UpdateUI()
    {
        goldSlot.UpdateUI(new HeroRecruitDataGold());
    }

    void OnItemDataChanged(long itemId)
    {
        UpdateUI();
    }

    public void OnBackBtnPressed()
    {
        UIManager.inst.BackToPreDlg();
    }
}
