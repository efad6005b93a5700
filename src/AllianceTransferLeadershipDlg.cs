/*
 * Lets the high lord pick another member to receive leadership. ShowMembers reads the alliance's
 * member list from PlayerData and keeps each member other than the player who has a user record.
 * It clones one label per kept member into the grid. _rows maps each clone back to its user so a
 * tap can select it. The transfer button stays disabled until a member is chosen. OnTransferClick
 * hands that member to the confirmation popup, whose callback reports the result.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;
using DB;

/// <summary>
/// The high lord hands the alliance over ("Alliance/AllianceTransferLeadershipDlg", opened once the
/// member list is loaded): the other members with their power; the chosen one is confirmed in
/// "Alliance/AllianceTransferPopup", which sends the transfer.
/// </summary>
public class AllianceTransferLeadershipDlg : Dialog
{
    public UIScrollView scrollView;
    public UIGrid grid;
    /// <summary>Member row template: "name  power"; a tap selects the member.</summary>
    public UILabel rowTemplate;
    public UILabel selectedLabel;
    public UIButton transferButton;

    private readonly Dictionary<GameObject, UserData> _rows = new Dictionary<GameObject, UserData>();
    private UserData _selected;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        rowTemplate.gameObject.SetActive(false);
        ShowMembers();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearRows();
    }

    private void ShowMembers()
    {
        ClearRows();
        AllianceData allianceData = PlayerData.inst.allianceData;
        List<UserData> members = new List<UserData>();
        if (allianceData != null)
        {
            foreach (AllianceMemberData member in allianceData.members.datas.Values)
            {
                UserData user = DBManager.inst.DB_User.Get(member.uid);
                // Members missing from the local user table are left out, so the list can be
                // shorter than the alliance's member count.
                if (member.uid != PlayerData.inst.uid && user != null)
                {
                    members.Add(user);
                }
            }
        }
        // Strongest first.
        members.Sort((a, b) => b.power.CompareTo(a.power));
        for (int i = 0; i < members.Count; i++)
        {
            GameObject go = NGUITools.AddChild(grid.gameObject, rowTemplate.gameObject);
            go.SetActive(true);
            go.GetComponent<UILabel>().text = string.Format("{0}  {1}", members[i].userName, Utils.FormatThousands(members[i].power.ToString()));
            UIEventListener.Get(go).onClick = OnRowClick;
            _rows.Add(go, members[i]);
        }
        // Clears any earlier choice so the button starts disabled on every showing.
        Select(null);
        grid.Reposition();
        scrollView.ResetPosition();
    }

    private void OnRowClick(GameObject go)
    {
        UserData user;
        if (_rows.TryGetValue(go, out user))
        {
            Select(user);
        }
    }

    private void Select(UserData user)
    {
        _selected = user;
        selectedLabel.text = user != null ? user.userName : string.Empty;
        transferButton.isEnabled = user != null;
    }

    /// <summary>
    /// On success the alliance chat is told and the player goes back to the alliance screen.
    /// </summary>
    public void OnTransferClick()
    {
        if (_selected == null)
            return;
        // Copied so the callback still names the chosen member if the selection changes or is
        // cleared while the popup is open.
        UserData target = _selected;
        AllianceTransferPopup.Parameter p = new AllianceTransferPopup.Parameter();
        p.targetUid = target.uid;
        p.callback = (bool ret, object result) =>
        {
            if (ret)
            {
                // The chat notice goes out on success even if this dialog has closed; only going
                // back depends on it still being shown.
                ChatMessageManager.SendAllianceMessage(ChatMessageManager.AllianceMessageType.transferLeadership, target.userName, null, null);
                if (this != null && IsShown)
                {
                    UIManager.inst.BackToPreDlg(null, null);
                }
            }
        };
        UIManager.inst.OpenPopup("Alliance/AllianceTransferPopup", p);
    }

    private void ClearRows()
    {
        foreach (GameObject go in _rows.Keys)
        {
            // Hidden at once because Destroy only takes effect at the end of the frame.
            go.SetActive(false);
            Object.Destroy(go);
        }
        _rows.Clear();
        _selected = null;
    }
}
