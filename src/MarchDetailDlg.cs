/*
 * Lists the legends and troop types of one march looked up by id. Item objects come from two pools
 * that are set up from the templates on the first show. Each show releases the previous items back
 * to the pools, creates one legend slot per legend entry and one troop row per troop key, and
 * fills them. It then repositions the grids and resets the scroll view. Closing the dialog
 * releases the items again.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;
using DB;
using UI;

public class MarchDetailDlg : UI.Dialog
{
    public UIGrid  legendGrid;
    public UIGrid  troopGrid;
    public UIScrollView scrollView;
	public GameObject legendItemTemplate;
	public GameObject troopItemTemplate;

    public UILabel troopTotalAmount;
    public UILabel legendTotalAmount;

	/// <summary>
	/// Guards the one-time pool setup; the pools keep their template and parent across later shows.
	/// </summary>
	private bool m_Initialized = false;
	GameObjectPool m_LegendPool = new GameObjectPool();
	GameObjectPool m_TroopPool = new GameObjectPool();

    public class Parameter : UI.Dialog.DialogParameter
    {
        public long marchId;
    }

	private long trooptotalamount;
	private int trooptype; 

    private int legendcount = 3;

	private List<LegendItem> lstMarchLegend = new List<LegendItem>();
	private List<MarchTroopItemUI> lstMarchTroop = new List<MarchTroopItemUI>();

	/// <summary>
	/// Each item is cleared before release so a reused pooled object carries no old data. The lists
	/// are emptied afterwards so the next show starts with none.
	/// </summary>
	void Clear()
	{
		for (int i = 0; i < lstMarchLegend.Count; ++i)
		{
			lstMarchLegend[i].Clear();
			m_LegendPool.Release(lstMarchLegend[i].gameObject);
		}
		for (int i = 0; i < lstMarchTroop.Count; ++i)
		{
			lstMarchTroop[i].Clear();
			m_TroopPool.Release(lstMarchTroop[i].gameObject);
		}
		lstMarchLegend.Clear();
		lstMarchTroop.Clear();
	}

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
		Parameter parameter = orgParam as Parameter;
		if (!m_Initialized){
			m_LegendPool.Initialize(legendItemTemplate,legendGrid.gameObject);
			m_TroopPool.Initialize(troopItemTemplate,troopGrid.gameObject);
			m_Initialized = true;
		}

		Clear();
        List<LegendData> lstLongtermLegend = new List<LegendData>();
        lstLongtermLegend.Clear();
        legendcount = 0;

		MarchData data = DBManager.inst.DB_March.Get(parameter.marchId);

		trooptotalamount = data.troopsInfo.totalCount;
		if (data.legends != null)
			legendcount = data.legends.Count;
		trooptype = data.troopsInfo.troops.Count;

        troopTotalAmount.text = trooptotalamount.ToString ();
        legendTotalAmount.text = legendcount.ToString();

		// Legend cells share the parent widget's width evenly on one line; for example, width 600
		// with 3 legends gives cells 200 wide. The guard keeps the division away from zero.
		if (legendcount > 0) {
			legendGrid.maxPerLine = legendcount;
			int width = legendGrid.gameObject.GetComponentInParent<UIWidget>().width;
			legendGrid.cellWidth = width/legendcount;
		}
		for (int i = 0; i < legendcount; i++) {
			GameObject go = m_LegendPool.AddChild(legendGrid.gameObject);
			go.SetActive(true);
			LegendItem legend = go.GetComponent<LegendItem>();
			legend.Clear();
			legend.HideInfo();
			legend.HideContent();
			lstMarchLegend.Add(legend);
		}

		lstLongtermLegend.Sort(new LengendSortRule());
        int j = 0;
		// Each entry is parsed into a legend id by DatabaseTools.UpdateData and given to the slot
		// at the same position. The slots were created from the same count, so the index stays in
		// range.
		if (data.legends != null) {

			long legendid = 0;
			foreach(var value in data.legends){
				DatabaseTools.UpdateData(value as string,ref legendid);
				LegendItem legend = lstMarchLegend[j++];
				legend.transform.localScale = new Vector3(0.75f, 0.75f, 1);  
				legend.SetData(legendid);    
			}
		}

		legendGrid.Reposition ();
		scrollView.ResetPosition ();

		// One row is created per troop key. The next loop fills the rows in the dictionary's key
		// order, so both loops work from the same troop count.
		for (int k = 0; k < trooptype; k++) {
			GameObject go = m_TroopPool.AddChild(troopGrid.gameObject);
			go.SetActive(true);
			MarchTroopItemUI troop = go.GetComponent<MarchTroopItemUI>();
			lstMarchTroop.Add(troop);
		}
		j = 0;
		if (data != null) {
			if(data.troopsInfo.troops != null)
			{
				foreach (string id in data.troopsInfo.troops.Keys)
				{
					Unit_StatisticsInfo info = ConfigManager.inst.DB_Unit_Statistics.GetData(id);
					MarchTroopItemUI troop = lstMarchTroop[j++];
					// Children of a reused row are switched back on before SetTroopInfo fills it.
					foreach(Transform child in troop.transform)
					{
						child.gameObject.SetActive(true);
					}
					int count = data.troopsInfo.troops[id].Count;
					info = ConfigManager.inst.DB_Unit_Statistics.GetData(id);
					troop.SetTroopInfo(info,count);
				}
			}
		}
		
		troopGrid.Reposition ();
		scrollView.ResetPosition ();
    }

    /// <summary>
    /// Orders legends by level, then power, then id, each descending; of two level 10 legends, the
    /// one with more power comes first.
    /// </summary>
    public class LengendSortRule : IComparer<LegendData>
    {
        public int Compare(LegendData x, LegendData y)
        {
            if (x.Level > y.Level)
                return -1;
            if (x.Level < y.Level)
                return 1;
            if (x.Power > y.Power)
                return -1;
            if (x.Power < y.Power)
                return 1;
            if (x.LegendID > y.LegendID)
                return -1;
            return 1;
        }
    };

	public void OnCloseBtnClicked()
	{
		UIManager.inst.CloseDlg (null);
		Clear();
	}
}
