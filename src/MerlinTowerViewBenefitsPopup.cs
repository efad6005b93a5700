/*
 * Lists the tower shop benefits the player has bought, along with current and maximum march
 * capacity. OnOpen reads the bought shop item ids from user data. InitData splits those ids by
 * config type into march-capacity items and other items. UpdateUI writes the capacity line, then
 * shows either a not-bought-yet tip or one instantiated row per non-capacity item. OnClose
 * destroys the rows it created.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UI;
using System;

/// <summary>
/// Display data for one benefit row: property name, value, the shop item's config type and the
/// number format.
/// </summary>
public class BenefitViewData
{
    public string benefitName;
    public float benefitValue;
    public int type;
    public PropertyDefinition.FormatType format;
}

public class MerlinTowerViewBenefitsPopup : Popup
{
    private const string TITLE = "tower_benefits_claimed_title";
    private const string TIPS = "tower_benefits_not_bought_yet_description";
    private const string CURRENT_CAPACITY = "id_march_capacity_counter";

    public UILabel title;
    public GameObject tips;
    public UILabel tipsLable;
    public UITable table;
    public GameObject benefitSlot;
    public UILabel currentMarchCapName;
    private List<int> shopItems;
    private List<int> marchCapacityList = new List<int>();
	/// <summary>
	/// Ids of bought items that are not march capacity; each one gets a row, and an empty list
	/// shows the tip instead.
	/// </summary>
	private List<int> noneMarchCapacityList = new List<int>();
	private List<MerlinTowerBenefitViewRender> renderList = new List<MerlinTowerBenefitViewRender>();

	public override void OnOpen(UIControler.UIParameter orgParam)
	{
	    // UserData must exist when the popup opens; if shopItems is null, both lists stay empty
	    // and the tip is shown.
	    shopItems = MerlinTowerPayload.Instance.UserData.shopItems;

        InitData();
        UpdateUI();
	}

	private void InitData()
	{
		title.text = ScriptLocalization.Get(TITLE, true);
	    if (shopItems != null)
	    {
	        for (int i = 0; i < shopItems.Count; i++)
	        {
	            var data = ConfigManager.inst.DB_MagicTowerShop.GetData(shopItems[i] );
	            // Each id is looked up in the tower shop config, and its type decides which list
	            // it joins.
	            if (data.type == (int)MerlinTowerBenefitItemRender.BenefitType.MarchCapacity)               
                    marchCapacityList.Add(shopItems[i]);                
                else                
                    noneMarchCapacityList.Add(shopItems[i]);
	        }
	    }
 	}

	private void UpdateUI()
	{
        var replaceArgs = new Dictionary<string, string>();
        replaceArgs.Add("0", MerlinTowerPayload.Instance.UserData.capacity.ToString());
	    // Fills placeholder "0" with the current capacity, then appends "/max"; for example,
	    // capacity 120 and max 200 end with "/200" after the localized 120.
	    currentMarchCapName.text = ScriptLocalization.GetWithPara(CURRENT_CAPACITY, replaceArgs, true);
	    currentMarchCapName.text += string.Format("/{0}", MerlinTowerPayload.Instance.UserData.maxCapacity.ToString());
         
        if (noneMarchCapacityList.Count == 0)
        {
			tips.SetActive(true);
		    tipsLable.text = ScriptLocalization.Get(TIPS, true);
        }
		else
        {
			tips.SetActive(false);
			for (int i = 0; i < noneMarchCapacityList.Count; i++)
			{
				// Each row is a fresh copy of the template, placed under the table with zero
				// offset and unit scale so it keeps the template's size under its new parent.
				var obj = Instantiate(benefitSlot);
				obj.transform.parent = table.transform;
				obj.transform.localPosition = Vector3.zero;
				obj.transform.localScale = Vector3.one;
				obj.SetActive(true);

			    var render = obj.GetComponent<MerlinTowerBenefitViewRender>();
			    var data = ConfigManager.inst.DB_MagicTowerShop.GetData(noneMarchCapacityList[i]);

                // Only the first benefit pair of each item is shown, and its value is always
                // formatted as a percent, whatever the property.
                var list = data.Benefits.GetBenefitsPairs(false);
                PropertyDefinition pd = list[0].propertyDefinition;
			    BenefitViewData benefitData = new BenefitViewData();
			    benefitData.benefitName = pd.Name;
			    benefitData.benefitValue = list[0].value;
			    benefitData.type = data.type;
			    benefitData.format = PropertyDefinition.FormatType.Percent;

			    render.SetData(benefitData);
			    renderList.Add(render);
			}
		}
	}

    private void ClearData()
    {
        // Detaches, hides and destroys every row created by UpdateUI.
        for (int i = 0; i < renderList.Count; i++)
        {
            renderList[i].transform.parent = null;
            renderList[i].gameObject.SetActive(false);
            UnityEngine.Object.Destroy(renderList[i].gameObject);
        }
    }

	public void OnCloseBtnClicked()
	{
        UIManager.inst.ClosePopup(ID);
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        ClearData();
    }
}
