/*
 * Fills a gather report popup from its parameter hashtable: the header art, a title built from the
 * mine level, and the tower coin's name, icon and gained amount. Init runs on every OnShow, so the
 * popup is rebuilt from the current param each time it appears. The location button casts the
 * attached mail to WarMessage and travels to its k, x, y.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;

public class MerlinTowerGatherReportPopup : BaseReportPopup
{
	private WarMessage message;
	public UILabel tileNameLabel;
	public UILabel itemName;
	public UILabel itemCount;
	public UITexture itemTexture;

	public TableContainer tableContainer;
	
	private void Init()
	{
		BuilderFactory.Instance.HandyBuild(headerTexture, "Texture/GUI_Textures/gather_report_header", null, true, false);

		ConfigInfo();
		ConfigReward();

		tableContainer.ResetPosition();
	}

	private void ConfigInfo()
	{
		if (param.hashtable.ContainsKey("mine_level"))
		{
			int number = 0;
			// If the value is not a number, TryParse leaves 0, so the title shows level 0. The
			// number fills parameter "0" of the localized text.
			int.TryParse(param.hashtable["mine_level"].ToString(), out number);
			var offset = new Dictionary<string, string>();
			offset.Add("0", number.ToString());
			tileNameLabel.text = I2.Loc.ScriptLocalization.GetWithPara("tower_mine_level_name", offset, true);
		}
		else
		{
			tileNameLabel.text = string.Empty;
		}
	}

	private void ConfigReward()
	{
		ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem("item_magic_tower_coin_1");
		if (itemInfo != null)
		{
			itemName.text = itemInfo.LocName;
			BuilderFactory.Instance.HandyBuild(itemTexture, itemInfo.ImagePath);
		}

		if (param.hashtable.ContainsKey("crystal_number"))
		{
			int number = 0;
			// For example, 35 shows "+35". If the key is missing, the label keeps whatever text it
			// already had.
			int.TryParse(param.hashtable["crystal_number"].ToString(), out number);
			itemCount.text = string.Format("+{0}", number);
		}
	}

	public void OnLocationClicked ()
	{
		WarMessage message = ((WarMessage)param.mail);
		
		GoToTargetPlace(message.k, message.x, message.y);
	}

	public override void OnShow (UIControler.UIParameter orgParam)
	{
		base.OnShow (orgParam);
		Init();
	}
	
	public override void OnHide (UIControler.UIParameter orgParam)
	{
		base.OnHide (orgParam);
	}
}
