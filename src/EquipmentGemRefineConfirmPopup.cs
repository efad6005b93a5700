/*
 * Shows the gems about to be consumed in a refine as a confirmation list, grouped by config with
 * summed counts, and sends the upgrade request when the player confirms. OnOpen copies the main
 * gem id, the consumed (gem id, count) pairs and the finish callback from its Parameter. Init then
 * sorts the pairs and clones the row template into the table. A successful upgrade closes the
 * popup, runs the callback and plays a sound.
 */
using System;
using System.Collections.Generic;
using UI;
using UnityEngine;

/// <summary>
/// One confirmation row; setGemDesc does nothing when no label is assigned.
/// </summary>
public class GemEnhanceConfirmItem : MonoBehaviour
{
	public UILabel lblGemDesc;

	public void setGemDesc(string name)
	{
		if (lblGemDesc != null)
		{
			lblGemDesc.text = name;
		}
	}
}

public class GemEnhanceConfirmPopup : Popup
{
	public class Parameter : PopupParameter
	{
		public long mainGemId;

		public List<KeyValuePair<long, long>> ateGems;

		public Action onRequestFinished;
	}

	public GemEnhanceConfirmItem template;

	public UITable table;

	public Action OnRequestFinished;

	private long mainGemId;

	private List<KeyValuePair<long, long>> ateGems;

	/// <summary>
	/// Puts non-exp gems before exp gems, then higher level first, then lower ConfigId first; e.g.
	/// two non-exp gems at levels 3 and 5 put the level 5 gem first. Missing DB data compares as
	/// equal.
	/// </summary>
	private int SortRule(KeyValuePair<long, long> x, KeyValuePair<long, long> y)
	{
		DB.GemData xGemData = DB.DBManager.inst.DB_Gems.Get(x.Key);
		DB.GemData yGemData = DB.DBManager.inst.DB_Gems.Get(y.Key);
		if (xGemData == null || yGemData == null)
		{
			D.error("GemEnhanceConfirmPopup Init error. gem data not found");
			return 0;
		}
		if (GemManager.Instance.IsExpGem(xGemData) && !GemManager.Instance.IsExpGem(yGemData))
		{
			return 1;
		}
		if (!GemManager.Instance.IsExpGem(xGemData) && GemManager.Instance.IsExpGem(yGemData))
		{
			return -1;
		}
		if (xGemData.Level == yGemData.Level)
		{
			return xGemData.ConfigId.CompareTo(yGemData.ConfigId);
		}
		return -xGemData.Level.CompareTo(yGemData.Level);
	}

	private void Init()
	{
		// Rows follow the order in which each ConfigId is first met in the sorted list; configIds
		// keeps that order, which enumerating the dictionary would not guarantee.
		ateGems.Sort(SortRule);
		List<long> configIds = new List<long>();
		Dictionary<long, long> countByConfigId = new Dictionary<long, long>();
		foreach (KeyValuePair<long, long> ateGem in ateGems)
		{
			long gemId = ateGem.Key;
			long count = ateGem.Value;
			DB.GemData gemData = DB.DBManager.inst.DB_Gems.Get(gemId);
			if (!countByConfigId.ContainsKey(gemData.ConfigId))
			{
				countByConfigId.Add(gemData.ConfigId, count);
				configIds.Add(gemData.ConfigId);
			}
			else
			{
				// Gems that share a config merge into one row: (gem 11, count 1) and (gem 12,
				// count 3) with the same config give "Name × 4".
				countByConfigId[gemData.ConfigId] += count;
			}
		}
		foreach (long configId in configIds)
		{
			GameObject row = NGUITools.AddChild(table.gameObject, template.gameObject);
			NGUITools.SetActive(row, true);
			ConfigEquipmentGemInfo gemConfig = ConfigManager.inst.DB_EquipmentGem.GetData(configId);
			if (gemConfig == null)
			{
				continue;
			}
			ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(gemConfig.itemID);
			if (itemInfo != null)
			{
				GemEnhanceConfirmItem confirmItem = row.GetComponent<GemEnhanceConfirmItem>();
				if (confirmItem != null)
				{
					confirmItem.setGemDesc($"{itemInfo.LocName} × {countByConfigId[configId]}");
				}
			}
		}
		table.Reposition();
	}

	public void OnConfirmBtnClick()
	{
		// Each gem id must appear only once in ateGems, since Dictionary.Add throws on a repeated
		// key.
		Dictionary<long, long> ateGemIds = new Dictionary<long, long>();
		foreach (KeyValuePair<long, long> ateGem in ateGems)
		{
			ateGemIds.Add(ateGem.Key, ateGem.Value);
		}
		GemManager.Instance.Upgrade(mainGemId, ateGemIds, delegate(bool ret, object obj)
		{
			// On failure nothing happens and the popup stays open.
			if (ret)
			{
				UIManager.inst.ClosePopup(base.ID);
				if (OnRequestFinished != null)
				{
					OnRequestFinished();
				}
				AudioManager.Instance.StopAndPlaySound("sfx_city_gemstone_refine");
			}
		});
	}

	private void Dispose()
	{
	}

	public void OnCloseBtnClick()
	{
		UIManager.inst.ClosePopup(base.ID);
	}

	public override void OnOpen(UIControler.UIParameter orgParam = null)
	{
		base.OnOpen(orgParam);
		if (orgParam != null)
		{
			mainGemId = (orgParam as Parameter).mainGemId;
			ateGems = (orgParam as Parameter).ateGems;
			OnRequestFinished = (orgParam as Parameter).onRequestFinished;
			Init();
		}
	}

	public override void OnClose(UIControler.UIParameter orgParam)
	{
		Dispose();
		base.OnClose(orgParam);
	}
}
