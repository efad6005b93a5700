/*
 * Lists every reward of the current marksman data as record-style rows in a scrolling grid. Each
 * showing sets up the pool with the row prefab, clears old rows, creates one pooled renderer per
 * reward in stay-index order, then repositions the grid. Hiding returns the rows to the pool and
 * clears it.
 */
using System.Collections.Generic;

using DB;

using UI;

using UnityEngine;

public class MarksmanHistoryPopup : Popup
{
	public UIScrollView scrollView;

	public UIGrid grid;

	public GameObject itemPrefab;

	public GameObject itemRoot;

	private Dictionary<int, MarksmanRewardItemRenderer> _itemDict = new Dictionary<int, MarksmanRewardItemRenderer>();

	private GameObjectPool _itemPool = new GameObjectPool();

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);

		_itemPool.Initialize(itemPrefab, itemRoot);

		UpdateUI();
	}

	public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);

		ClearData();
	}

	public void OnCloseButtonClicked()
	{
		UIManager.inst.ClosePopup(ID);
	}

	private void UpdateUI()
	{
		ClearData();

		var rewardDataList = MarksmanPayload.Instance.TempMarksmanData.RewardDataList;
		if(rewardDataList != null)
		{
			for (int i = 0; i < rewardDataList.Count; ++i)
			{
				var renderer = CreateItemRenderer(rewardDataList[i], MarksmanData.RewardType.RECORD);
				// Keys are list positions, so the dictionary serves only to find rows again for
				// release.
				_itemDict.Add(i, renderer);
			}
		}

		Reposition();
	}

	private void ClearData()
	{
		foreach (var item in _itemDict)
		{
			var go = item.Value.gameObject;
			// Rows are deactivated before they go back to the pool.
			go.SetActive(false);
			_itemPool.Release(go);
		}

		_itemDict.Clear();
		_itemPool.Clear();
	}

	private void Reposition()
	{
		grid.repositionNow = true;
		grid.Reposition();
		scrollView.ResetPosition();
		scrollView.gameObject.SetActive(false);
		scrollView.gameObject.SetActive(true);
	}

	private MarksmanRewardItemRenderer CreateItemRenderer(MarksmanData.RewardData rewardData, MarksmanData.RewardType rewardType)
	{
        // Rows come from the pool as children of the grid. The prefab must carry a
        // MarksmanRewardItemRenderer, because the component is used without a null check.
        var go = _itemPool.AddChild(grid.gameObject);
		go.SetActive(true);
		var renderer = go.GetComponent<MarksmanRewardItemRenderer>();
		renderer.SetData(rewardData, rewardType);
		return renderer;
	}
}
