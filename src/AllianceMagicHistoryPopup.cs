/*
 * Shows a scrollable list of history records that a HistoryDataProxy fetches for an action name,
 * with a title and empty-state text also taken from the proxy. OnOpen builds the proxy and calls
 * LoadData, which subscribes UpdateUI to the proxy's finish event and starts the fetch. UpdateUI
 * creates one item per record. Each item reports back through InitCallBack, and once every record
 * has reported, the table is laid out and the scroll view is reset. OnClose unsubscribes, destroys
 * the proxy and destroys every item created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DB;
using UI;

public class AllianceMagicHistoryPopup : Popup
{
    public UILabel emptyLabel;
    public UIScrollView scroll;
    public UITable container;
    public UILabel title;
    public UILabel tip;
    public AllianceMagicHistoryItem itemPrefab;
    
    /// <summary>
    /// Replaced by the proxy's list in UpdateUI; its Count is the number of item callbacks
    /// InitCallBack waits for before laying out.
    /// </summary>
    private List<IHistoryData> datas = new List<IHistoryData>();
    private List<AllianceMagicHistoryItem> items = new List<AllianceMagicHistoryItem>();
    private HistoryDataProxy _proxy;
    /// <summary>
    /// Used when no Parameter is given or its action is null or empty.
    /// </summary>
    private string _action = "AllianceTemple:loadHistory";
    public UIButton _viewMailButton;

    
    public class Parameter : PopupParameter
    {
        /// <summary>
        /// Decides whether the mail button is shown; the button is left as it is when the popup
        /// opens without a Parameter.
        /// </summary>
        public bool viewMail = false;
        public string action = string.Empty;
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen (orgParam);
        Parameter parameter = orgParam as Parameter;
        if (parameter != null && !string.IsNullOrEmpty (parameter.action)) {
            _action = parameter.action;    
        }
        _proxy = new HistoryDataProxy (_action);
        title.text = _proxy.GetTitle ();
        emptyLabel.text = _proxy.GetEmptyLabel ();
        NGUITools.SetActive (tip.gameObject, false);
        if (_viewMailButton != null && parameter != null) {
            NGUITools.SetActive (_viewMailButton.gameObject, parameter.viewMail);
        }
        LoadData ();
    }

    /// <summary>
    /// The popup closes itself first, then the mail dialog opens on the battle-report category.
    /// </summary>
    public void OnViewMail()
    {
        OnCloseHandler ();
        MailMainDlg.Parameter parameter = new MailMainDlg.Parameter ();
        parameter.category = MailCategory.BattleReport;
        UIManager.inst.OpenDlg ("Mail/MailMainDlg", parameter, true, true, true);
    }

    private bool isDestroy = false;

    /// <summary>
    /// Sets the flag that UpdateUI checks, so a fetch that finishes after this object is destroyed
    /// builds no items.
    /// </summary>
    private void OnDestroy()
    {
        isDestroy = true;
    }

    /// <summary>
    /// Runs when the proxy raises OnFetchDataFinish, so the records are only read once the fetch
    /// has ended.
    /// </summary>
    private void UpdateUI()
    {
        if (isDestroy)
        {
            return;
        }
        datas = _proxy.GetData ();
        for (int i = 0; i < datas.Count; i++) {
            AllianceMagicHistoryItem item = GetItem ();
            item.SetData (datas [i]);
            item.InitCallBack = InitCallBack;
            items.Add (item);
        }
        // LoadData hid this label before fetching, so it is shown only when the fetch returned
        // zero records; in that case InitCallBack never runs and the tip stays hidden.
        if (datas.Count == 0) {
            NGUITools.SetActive (emptyLabel.gameObject, true);
        }
    }

    private int initCount = 0;
    private void InitCallBack(AllianceMagicHistoryItem item)
    {
        initCount++; 
        // GetItem creates items under the scroll view, and each one is moved under the table only
        // when it reports in.
        item.transform.parent = container.transform;
        // Layout runs once, on the last report: with 3 records, the third call makes initCount 3
        // and triggers it.
        if (initCount == datas.Count) {
            container.Reposition ();
            scroll.ResetPosition ();
            // The tip appears only when the laid-out content is taller than the scroll view.
            NGUITools.SetActive (tip.gameObject, scroll.shouldMoveVertically);
        }
    }

    private AllianceMagicHistoryItem GetItem()
    {
        GameObject go = NGUITools.AddChild (scroll.gameObject, itemPrefab.gameObject);
        AllianceMagicHistoryItem item = go.GetComponent<AllianceMagicHistoryItem> ();
        NGUITools.SetActive (go, true);
        return item;
    }

    private void LoadData()
    {
        datas.Clear ();
        initCount = 0;
        NGUITools.SetActive (emptyLabel.gameObject, false);
        // Removing before adding keeps a single subscription, so UpdateUI does not run twice if
        // LoadData is called again.
        _proxy.OnFetchDataFinish -= UpdateUI;
        _proxy.OnFetchDataFinish += UpdateUI;
        _proxy.FetchData ();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose (orgParam);
        Clear ();
    }

    private void Clear()
    {
        _proxy.OnFetchDataFinish -= UpdateUI;
        _proxy.Destroy ();
        _proxy = null;
        for (int i = 0; i < items.Count; i++) {
            AllianceMagicHistoryItem item = items [i];
            // The callback is cleared before destruction so an item cannot report back into this
            // popup afterwards.
            item.InitCallBack = null;
            NGUITools.Destroy (item.gameObject);
        }
        items.Clear ();
    }

    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup (ID, null);
    }
}
