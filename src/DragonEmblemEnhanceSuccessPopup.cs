/*
 * Popup shown after an emblem enhancement, listing the emblem's icon, level and name, plus one
 * label per benefit. OnOpen stores the Parameter and builds the content once. OnShow only
 * repositions the grid, and both buttons just close the popup.
 */
using UnityEngine;
using UI;

public class DragonEmblemEnhanceSuccessPopup : Popup {

  public const string SHOP_RECLAIM_GEM = "shopitem_gemstone_reclaim";

  public UITexture m_EmblemIcon;
  public UILabel m_EmblemLevel;
  public UILabel m_EmblemName;
  public UILabel m_EmblemBenefit;
  public UIGrid grid;

  private Parameter m_Parameter;
  public override void OnOpen(UIControler.UIParameter orgParam)
  {
    base.OnOpen (orgParam);
    m_Parameter = orgParam as Parameter;
    UpdateUI ();
  }

  public override void OnShow(UIControler.UIParameter orgParam = null)
  {
    base.OnShow (orgParam);
    grid.Reposition ();
  }

  public override void OnClose(UIControler.UIParameter orgParam)
  {
    base.OnClose (orgParam);
  }

  public void OnClosePressed()
  {
    UIManager.inst.ClosePopup (ID);
  }

  public void OnConfirmPressed()
  {
    UIManager.inst.ClosePopup (ID);
  }

  private void UpdateUI()
  {
    var info = m_Parameter.emblemInfo;
    // With no emblem info, none of the labels or the icon are filled in.
    if (info == null) {
      return;
    }

    BuilderFactory.Instance.HandyBuild (m_EmblemIcon, info.ImagePath, null, true);
    m_EmblemLevel.text = Utils.XLAT ("id_lv") + " " + info.level.ToString();
    m_EmblemName.text = info.LocName;
    var benefitList = info.GetBenefits ();
    for (int i = 0; i < benefitList.Count; i++) {
      Benefits.BenefitValuePair item = benefitList [i];

      // Each benefit's internal ID selects its property definition, which supplies the name and
      // formats the raw value for display.
      PropertyDefinition property = ConfigManager.inst.DB_Properties [item.internalID];
      string name = property.Name;
      string valueText = property.ConvertToDisplayString (item.value);
      UILabel cell = GetBenefitItem ();
      cell.text = name + " " + valueText;
      // Each cloned row must have a child named "tip" holding a UILabel. It shows, in grey, the
      // level needed to unlock the benefit at index i.
      UILabel tip = cell.transform.FindChild ("tip").GetComponent<UILabel> ();
      long levelNeeded = DragonEmblemManager.Instance.GetBenefitUnlockLevel (info.internalId, i);
      string tipText = Utils.XLAT ("dragon_emblem_level_needed_subtitle", "0", levelNeeded.ToString());
      tip.text = tipText;
      tip.color = Utils.GetColorFromHex (0x9d9d9d);
    }
  }

  private UILabel GetBenefitItem()
  {
    // Clones the benefit label template under the grid and activates the clone. The rows are laid
    // out by the grid reposition in OnShow.
    GameObject obj = NGUITools.AddChild (grid.gameObject,m_EmblemBenefit.gameObject);
    UILabel label = obj.GetComponent<UILabel> ();
    obj.SetActive (true);
    return label;
  }

  public class Parameter : Popup.PopupParameter
  {
    public DragonEmblemInfo emblemInfo;
  }

}
