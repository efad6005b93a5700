/*
 * Popup showing the history of royal gift packages. OnShow hides the template and requests the log
 * from the server. A successful callback stores the Hashtable and rebuilds the list, turning each
 * entry into a time and a localized description, with the newest first. Items are cloned from the
 * template under the table and destroyed on each rebuild, and m_layoutDirty defers the layout to
 * LateUpdate.
 */
using UnityEngine;
using UI;
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;

public class WonderGiftHistoryPopup : Popup {
    [SerializeField]
    protected WonderGiftHistoryItem m_template;
    [SerializeField]
    protected UITable m_container;
    [SerializeField]
    protected UIScrollView m_scrollView;
    [SerializeField]
    protected GameObject m_rootNoLogTip;

    protected Hashtable m_historyData;
    protected List<WonderGiftHistoryItem> m_allHistoryItem = new List<WonderGiftHistoryItem>();

    /// <summary>
    /// UpdateHistoryList sets this and LateUpdate consumes it once, so the table is laid out after
    /// all items of a rebuild exist.
    /// </summary>
    protected bool m_layoutDirty;

    public override void OnShow(UIControler.UIParameter orgParam) {
        base.OnShow(orgParam);
        m_template.gameObject.SetActive(false);
        RequestManager.inst.SendRequest("wonder:loadKingGiftLog", null, onRequestCallBack, true);
    }

    /// <summary>
    /// A failed request changes nothing, so the list shown before stays in place.
    /// </summary>
    protected void onRequestCallBack(bool result, object data) {
        if (result) {
            m_historyData = data as Hashtable;
            UpdateUI();
        }
    }

    public override void OnHide(UIControler.UIParameter orgParam) {
        base.OnHide(orgParam);
    }

    protected void UpdateUI() {
        UpdateHistoryList();
    }

    protected class HistoryData {
        public long sendTime;
        public string senderName;
        public string receiverName;
        public string packageName;
    }

    /// <summary>
    /// Sorts by descending send time, so newer entries come first.
    /// </summary>
    protected int HistoryDataSorFunc(HistoryData a, HistoryData b) {
        return b.sendTime.CompareTo(a.sendTime);
    }

    protected void UpdateHistoryList() {
        DestroyAllHistoryItem();

        // With no data the old items are still removed, but the no-log tip and the layout flag
        // keep their previous state.
        if (m_historyData == null) {
            return;
        }

        List<HistoryData> allItems = new List<HistoryData>();
        // Each key is a send time and stays 0 when it doesn't parse; each value is a Hashtable
        // holding sender_name, receiver_name and package_id.
        foreach(DictionaryEntry h in m_historyData) {
            HistoryData data = new HistoryData();
            Int64.TryParse(h.Key.ToString(), out data.sendTime);
            Hashtable record = h.Value as Hashtable;
            data.senderName = record["sender_name"].ToString();
            data.receiverName = record["receiver_name"].ToString();
            long packageId = 0;
            Int64.TryParse(record["package_id"].ToString(), out packageId);
            WonderPackageInfo info = ConfigManager.inst.DB_WonderPackage.Get(packageId);
            // An unknown package id leaves packageName null in the description.
            if (info != null) {
                data.packageName = ScriptLocalization.Get(info.name, true);
            }

            allItems.Add(data);
        }

        allItems.Sort(HistoryDataSorFunc);
        bool dataValid = false;
        foreach (HistoryData data in allItems) {
            WonderGiftHistoryItem item = AddHistoryItem();
            string time = Utils.FormatTimeForMail(data.sendTime);
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("0", data.senderName);
            param.Add("1", data.receiverName);
            param.Add("2", data.packageName);
            string desc = ScriptLocalization.GetWithPara("throne_royal_pakage_announcement", param, true);
            item.setData(time, desc);
            dataValid = true;
        }

        // The tip shows only when no entry was added.
        m_rootNoLogTip.SetActive(!dataValid);

        m_layoutDirty = true;
    }

    protected void LateUpdate() {
        if (m_layoutDirty) {
            m_layoutDirty = false;
            m_container.repositionNow = true;
            m_container.Reposition();
            m_scrollView.movement = UIScrollView.Movement.Unrestricted;
            m_scrollView.ResetPosition();
            m_scrollView.currentMomentum = Vector3.zero;
            m_scrollView.movement = UIScrollView.Movement.Vertical;
        }
    }

    protected void DestroyAllHistoryItem() {
        foreach(var item in m_allHistoryItem) {
            // Unity's bool check on objects skips items that were already destroyed.
            if (item) {
                UnityEngine.Object.Destroy(item.gameObject);
            }
        }
        m_allHistoryItem.Clear();
    }

    protected WonderGiftHistoryItem AddHistoryItem() {
        // The template is kept inactive, so each clone has to be activated.
        GameObject go = UnityEngine.Object.Instantiate(m_template.gameObject);
        // SetParent keeps the world transform by default, so the local scale is set back to one
        // afterward.
        go.transform.SetParent(m_container.transform);
        go.transform.localScale = Vector3.one;
        go.SetActive(true);

        WonderGiftHistoryItem item = go.GetComponent<WonderGiftHistoryItem>();
        m_allHistoryItem.Add(item);
        return item;
    }

    public void OnButtonCloseClicked() {
        UIManager.inst.ClosePopup(ID);
    }
}
