/*
 * Renders one selectable gem tile from a GemEnhanceComponentData. Init resolves the gem's config
 * and item to fill the icon, background, level, name and total exp, and Select reads and writes
 * the tile's toggle. Toggle changes are forwarded to OnToggleChangedHandler with the tile itself
 * as the argument.
 */
using System;
using DB;
using I2.Loc;
using UnityEngine;

public class GemEnhanceComponent : ComponentRenderBase
{
	public Action<GemEnhanceComponent> OnToggleChangedHandler;

	public UITexture texture;

	public UILabel lblGemLevel;

	public UILabel lblGemName;

	public UILabel lblExp;

	public UIToggle toggle;

	public UITexture backgroud;

	public Transform border;

	public GemData gemData;

	public ConfigEquipmentGemInfo gemConfig;

	/// <summary>
	/// Position in display order, set by the refine dialog before sorting so that equal priorities
	/// keep their order.
	/// </summary>
	public int Index;

	public override void Init()
	{
		GemEnhanceComponentData gemEnhanceComponentData = data as GemEnhanceComponentData;
		if (gemEnhanceComponentData == null)
		{
			return;
		}
		gemData = gemEnhanceComponentData.gemData;
		if (gemData == null)
		{
			return;
		}
		long configId = gemData.ConfigId;
		gemConfig = ConfigManager.inst.DB_EquipmentGem.GetData(configId);
		// Without a config or item, the labels keep whatever an earlier Init wrote.
		if (!(gemConfig == null))
		{
			long itemID = gemConfig.itemID;
			ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(itemID);
			if (item != null)
			{
				BuilderFactory.Instance.Build(texture, item.ImagePath, null, true);
				Utils.SetItemBackground(backgroud, item.internalId);
				lblGemLevel.text = $"Lv.{gemConfig.level}";
				lblGemName.text = item.LocName;
				Utils.SetItemName(lblGemName, item.internalId);
				lblExp.text = $"{ScriptLocalization.Get("forge_armory_gemstones_exp_name", true)} +{GemManager.Instance.GetGemTotalExp(gemData)}";
			}
		}
	}

	public override void Dispose()
	{
		BuilderFactory.Instance.Release(texture);
	}

	public void OnToggleChanged()
	{
		if (OnToggleChangedHandler != null)
		{
			OnToggleChangedHandler(this);
		}
	}

	public bool Select
	{
		get
		{
			return toggle.value;
		}
		set
		{
			toggle.value = value;
		}
	}
}
