/*
 * Popup listing alliance store purchase records. OnOpen expects a Parameter whose payload is an
 * ArrayList of Hashtables. It creates one AllianceStoreHistoryRenderer row per record, shows the
 * no-record marker when the list is empty, and chooses the fund or honor title from the type.
 */
using UnityEngine;
using System.Collections;
using UI;
using System.Collections.Generic;
using System;

public class AllianceStoreHistoryPopup : Popup
{
    public GameObject m_ItemPrefab;
    public GameObject m_NoRecord;
    public UILabel m_Title;
    public UITable m_Table;
    public UIScrollView m_ScrollView;

    private List<AllianceStoreHistoryRenderer> m_ItemList = new List<AllianceStoreHistoryRenderer>();

    public class Parameter : Popup.PopupParameter
    {
        public System.Object payload;
        public AllianceStoreType type;
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        Parameter parameter = orgParam as Parameter;
        ArrayList sourceArray = parameter.payload as ArrayList;
        // The payload must be an ArrayList. An empty one shows only the no-record marker.
        m_NoRecord.SetActive(sourceArray.Count == 0);
        m_Title.text = parameter.type == AllianceStoreType.Fund ? Utils.XLAT("alliance_store_fund_history_title") : Utils.XLAT("alliance_store_honor_history_title");
        for (int i = 0; i < sourceArray.Count; i++)
        {
            Hashtable itemData = sourceArray[i] as Hashtable;
            GameObject go = GameObject.Instantiate(m_ItemPrefab);
            go.SetActive(true);
            go.transform.parent = m_Table.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            AllianceStoreHistoryRenderer child = go.GetComponent<AllianceStoreHistoryRenderer>();
            child.SetData(parameter.type, itemData);
            m_ItemList.Add(child);
        }
        // Table layout and the scroll reset run after a 0.01-second delay rather than at once. Any
        // exception thrown there is caught and ignored, leaving the rows where they are.
        Utils.ExecuteInSecs(1f / 100, delegate
        {
            try
            {
                m_Table.Reposition();
                m_ScrollView.ResetPosition();
            }catch(Exception e)
            {

            }
        });
    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
