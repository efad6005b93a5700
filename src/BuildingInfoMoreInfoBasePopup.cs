/*
 * Shows a popup that lays out a building's data as a table. OnShow takes the BuildingInfo from its
 * Parameter, sets the localized title and description from the building type, then calls
 * PrepareData and then UpdateUI. PrepareData fills the shared headerData and elementsData fields.
 * UpdateUI reads those fields to build a header row and one grid row per entry, so a subclass that
 * overrides either step must keep that hand-off intact.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

public class BuildingInfoMoreInfoBasePopup : Popup
{
	protected BuildingInfo buildingInfo;
	
	protected string[] headerData;
	protected List<string[]> elementsData;

	public UILabel titelLabel;
	public UILabel descriptionLabel;
	public GridElementComponent header;
	public UIGrid elementGrid;

	public int totalWidth;

	public UIScrollView scrollView;

	public GameObject elementStyle0;
	public GameObject elementStyle1;

	public class Parameter : PopupParameter
	{
		public BuildingInfo info;
	}		

	public override void OnShow(UIControler.UIParameter orgParam = null)
	{
		base.OnShow(orgParam);

		// The cast yields null for any other parameter type, so callers must pass a Parameter with
		// info set, or the next line throws.
		Parameter parameter = orgParam as Parameter;
		buildingInfo = parameter.info;

		titelLabel.text = Utils.XLAT(buildingInfo.Type + "_name");
		descriptionLabel.text = Utils.XLAT(buildingInfo.Type + "_description");

		PrepareData();
		UpdateUI();
	}

	public override void OnHide(UIControler.UIParameter orgParam = null)
	{
		base.OnHide(orgParam);
	}

	public void OnClosePressed()
	{
		UIManager.inst.ClosePopup(ID);
	}

	virtual protected void PrepareData()
	{
        // Picks the filler for this building type and lets it write both the header and the row
        // list through ref.
        BuildingInfoUtils.PrepareDataMap[buildingInfo.Type](ref headerData, ref elementsData, buildingInfo);
	}

	virtual protected void UpdateUI()
	{
		header.FeedData(new GridElementComponentData(headerData, totalWidth));

		float maxElementHeight = 100;
		for (int i = 0; i < elementsData.Count; i++)
		{
            // Even rows use elementStyle0 and odd rows use elementStyle1, so row styles alternate.
            GameObject prefab = i % 2 == 0 ? elementStyle0 : elementStyle1;
            GameObject elementGameObject = NGUITools.AddChild(elementGrid.gameObject, prefab);
			elementGameObject.GetComponentInChildren<GridElementComponent> ().FeedData (new GridElementComponentData (elementsData [i], totalWidth));
			// Row index is level minus one, so at level 3 the third row (i = 2) gets the highlight
			// tint.
			if (i == buildingInfo.Building_Lvl - 1)
			{
				elementGameObject.GetComponentInChildren<UISprite>().color = Utils.GetColorFromHex(0x855818);
			}

			maxElementHeight = Mathf.Max (elementGameObject.GetComponentInChildren<UIGrid> ().cellHeight, maxElementHeight);
		}

		// Every sprite under the grid, in all rows, is set to the tallest cell height. With cells
		// of 80 and 120, each becomes 120; the result is never below the starting 100.
		UISprite[] sprites = elementGrid.GetComponentsInChildren<UISprite> ();
		for (int i = 0; i < sprites.Length; i++)
		{
			sprites [i].height = (int)maxElementHeight;
		}

		elementGrid.cellHeight = maxElementHeight;
		elementGrid.Reposition ();

		scrollView.ResetPosition ();
	}
}
