/*
 * Detail panel of the emblem handbook. Show takes the clicked icon's emblem, looks up its item
 * entry for the name, and rebuilds a table of labels from the emblem's benefits. If the component,
 * emblem or item entry is missing, it returns early and the previous content stays.
 */
using System.Collections.Generic;
using UnityEngine;


public class DragonEmblemHandbookDetailInfo : MonoBehaviour
{
  public UILabel emblemName;
  public UILabel curLvTemplete;
  public UISprite line;
  public UILabel emblemLevel;
  public UILabel benefitTitle;
  public UITable table;
  public UIScrollView scrollView;

  private DragonEmblemHandbookComponent emblemComponent;
  private DragonEmblemInfo emblemInfo;

  public void Show(DragonEmblemHandbookComponent component)
  {
    emblemComponent = component;
    if(null == emblemComponent)
    {
      return;
    }

    emblemInfo = emblemComponent.emblemInfo;
    if(null == emblemInfo)
    {
      return;
    }

    long itemInfoID = emblemInfo.itemID;
    ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem (itemInfoID);
    if(null == itemInfo)
    {
      return;
    }

    string name = itemInfo.LocName;
    emblemName.text = name;

    benefitTitle.text = Utils.XLAT("id_uppercase_benefits");

    SetupBenefits ();
  }

  private void SetupBenefits()
  {
    // The table is emptied before every rebuild, so switching emblems replaces the rows rather
    // than adding to them.
    UIUtils.ClearTable (table);

    AddBenefitLabels (emblemInfo.GetBenefits (), curLvTemplete, "id_level");

    table.Reposition ();
    scrollView.ResetPosition ();
  }

  private void AddBenefitLabels(List<Benefits.BenefitValuePair> benefits, UILabel template, string descId)
  {
    int count = benefits.Count;
    // One extra row is made for the level header. With 3 benefits the loop creates 4 labels: the
    // header at i = 0 and benefit i - 1 at rows 1 to 3.
    int max = count + 1;
    for (int i = 0, len = max; i < len; i++)
    {
      GameObject benefitGO = NGUITools.AddChild(table.gameObject, template.gameObject);
      UILabel thisLabel = benefitGO.GetComponent<UILabel>();
      NGUITools.SetActive(thisLabel.gameObject, true);
      if (i == 0)
      {

        // The header shows the localized descId text, then the emblem's level, then the
        // dragon_max_level text in parentheses.
        string level = "(" + Utils.XLAT("dragon_max_level") + ")";
        thisLabel.text = I2.Loc.ScriptLocalization.Get(descId, true) + emblemInfo.level.ToString() + " " + level;
      }
      else
      {
        Benefits.BenefitValuePair item = benefits[i-1];
        // Each benefit row has a second line giving the level that unlocks benefit i - 1.
        long levelNeeded = DragonEmblemManager.Instance.GetBenefitUnlockLevel (emblemInfo.internalId, i-1);
        string levelStr = Utils.XLAT ("dragon_emblem_level_needed_subtitle", "0", levelNeeded.ToString ());
        thisLabel.text = string.Format ("{0}\n{1}", item.ToString (),levelStr);
      }

      // A separator line follows every row, including the last.
      AddLine ();
    }
  }

  private void AddLine()
  {
    GameObject go = NGUITools.AddChild (table.gameObject, line.gameObject);
    NGUITools.SetActive (go, true);
  }

  private void AddLevel()
  {
    GameObject lvGO = NGUITools.AddChild (table.gameObject, emblemLevel.gameObject);
    UILabel labelLevel = lvGO.GetComponent<UILabel> ();
    NGUITools.SetActive (lvGO, true);
    labelLevel.text = emblemInfo.level.ToString ();
  }
}
