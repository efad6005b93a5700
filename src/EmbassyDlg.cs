/*
 * Lists other players' reinforcements stationed in the player's city and sends them home. OnShow
 * draws what the local march data already holds and asks the server for fresh info. Every reply,
 * whether from loading or from either send-back, runs UpdateUI again, which destroys and rebuilds
 * all rows. Rows map their GameObject to the march, and selection is by owner uid, so one
 * selection covers every row of that owner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;
using DB;

/// <summary>
/// The reinforcements other alliance members keep in the player's city ("EmbassyDlg"): loaded with
/// "City:getEmbassyTroopsInfo", one row per reinforcing march with its owner and troop count. The
/// selected owner's troops are sent home with "City:sendEmbassyTroopsBack", all of them with
/// "City:sendEmbassyAllTroopsBack".
/// </summary>
public class EmbassyDlg : Dialog
{
    public UILabel totalLabel;
    public UIScrollView scrollView;
    public UIGrid grid;
    /// <summary>March row template: "owner  troops"; a tap selects the owner.</summary>
    public UILabel rowTemplate;
    public UILabel emptyTip;
    public UIButton sendBackButton;
    public UIButton sendAllBackButton;

    /// <summary>
    /// Filled only by UpdateUI and emptied by ClearRows; the key is the row object a tap reports.
    /// </summary>
    private readonly Dictionary<GameObject, MarchData> _rows = new Dictionary<GameObject, MarchData>();
    /// <summary>
    /// Holds the owner uid that the send-back button targets; 0 means none is selected.
    /// </summary>
    private long _selectedUid;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        rowTemplate.gameObject.SetActive(false);
        // Shows the cached rows at once, before the request's reply arrives.
        UpdateUI();
        Load();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearRows();
    }

    private void Load()
    {
        Hashtable postData = new Hashtable();
        postData["uid"] = PlayerData.inst.uid;
        MessageHub.inst.GetPortByAction("City:getEmbassyTroopsInfo").SendRequest(postData, OnReply, true);
    }

    private void OnReply(bool ret, object data)
    {
        // A reply that comes after the dialog is destroyed or hidden redraws nothing; the reply is
        // handled the same whether ret is true or false.
        if (this != null && IsShown)
        {
            UpdateUI();
        }
    }

    /// <summary>
    /// Other players' reinforcements that have arrived or are on their way, not those going home.
    /// </summary>
    private void UpdateUI()
    {
        ClearRows();
        long total = 0;
        foreach (MarchData march in DBManager.inst.DB_March.GetReinforceByUid(PlayerData.inst.uid))
        {
            if (march.ownerUid == PlayerData.inst.uid || march.IsReturn)
                continue;
            UserData owner = DBManager.inst.DB_User.Get(march.ownerUid);
            GameObject go = NGUITools.AddChild(grid.gameObject, rowTemplate.gameObject);
            go.SetActive(true);
            go.GetComponent<UILabel>().text = string.Format("{0}  {1}", owner != null ? owner.userName : string.Empty,
                Utils.FormatThousands(march.troopsInfo.totalCount.ToString()));
            UIEventListener.Get(go).onClick = OnRowClick;
            _rows.Add(go, march);
            // Sums the troops of the listed rows only, so rows of 1200 and 800 give 2000.
            total += march.troopsInfo.totalCount;
        }
        totalLabel.text = Utils.FormatThousands(total.ToString());
        emptyTip.gameObject.SetActive(_rows.Count == 0);
        sendAllBackButton.isEnabled = _rows.Count > 0;
        // Each rebuild clears the selection, which also disables the send-back button until a row
        // is tapped.
        Select(0);
        grid.Reposition();
        scrollView.ResetPosition();
    }

    private void OnRowClick(GameObject go)
    {
        MarchData march;
        if (_rows.TryGetValue(go, out march))
        {
            Select(march.ownerUid);
        }
    }

    private void Select(long uid)
    {
        _selectedUid = uid;
        foreach (KeyValuePair<GameObject, MarchData> pair in _rows)
        {
            // Every row of the selected owner turns green, not just the row that was tapped.
            pair.Key.GetComponent<UILabel>().color = pair.Value.ownerUid == uid ? Color.green : Color.white;
        }
        sendBackButton.isEnabled = uid > 0;
    }

    public void OnSendBackClick()
    {
        if (_selectedUid <= 0)
            return;
        // The button is disabled while the request is out, and the reply's rebuild clears the
        // selection, so it stays off until the next tap.
        sendBackButton.isEnabled = false;
        Hashtable postData = new Hashtable();
        postData["target_uid"] = _selectedUid;
        MessageHub.inst.GetPortByAction("City:sendEmbassyTroopsBack").SendRequest(postData, OnReply, true);
    }

    public void OnSendAllBackClick()
    {
        // The reply's rebuild enables this button again only if rows remain.
        sendAllBackButton.isEnabled = false;
        MessageHub.inst.GetPortByAction("City:sendEmbassyAllTroopsBack").SendRequest(null, OnReply, true);
    }

    private void ClearRows()
    {
        foreach (GameObject go in _rows.Keys)
        {
            go.SetActive(false);
            // Each row is deactivated first because Unity's Destroy only takes effect at the end
            // of the frame.
            Object.Destroy(go);
        }
        _rows.Clear();
        _selectedUid = 0;
    }
}
