/*
 * Lists the kingdom's moderators returned by the server as clickable labels, and turns a click
 * into a new mail addressed to that moderator. OnShow clears the old rows and sends the request.
 * The reply builds rows from the cloned template and keeps each row both in _rows, for teardown,
 * and in _modNames, for the click lookup. ClearRows empties both together on show, on hide and
 * before each rebuild, so the two collections always describe the same rows.
 */
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

/// <summary>
/// Help from the kingdom's moderators (settings, "view help"): the moderators the server finds
/// (Player:searchModerator), each with the language they speak; tapping one opens a mail to them.
/// </summary>
public class ModEntrance : Popup
{
    public UIScrollView scrollView;
    public UIGrid grid;
    /// <summary>One moderator; the template stays hidden and is cloned.</summary>
    public UILabel modTemplate;
    public GameObject noModTip;

    private readonly List<GameObject> _rows = new List<GameObject>();
    /// <summary>
    /// Maps each row object to the bare moderator name, without the language suffix shown on the
    /// label; the mail is addressed with this name.
    /// </summary>
    private readonly Dictionary<GameObject, string> _modNames = new Dictionary<GameObject, string>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        modTemplate.gameObject.SetActive(false);
        ClearRows();
        noModTip.SetActive(false);
        // The reply is used only when it succeeded and _state.isStatesInvalid is false; otherwise
        // the list stays as OnShow left it.
        MessageHub.inst.GetPortByAction("Player:searchModerator").SendRequest(null, (bool ret, object data) =>
        {
            if (ret && !_state.isStatesInvalid)
            {
                ShowModerators(data as ArrayList);
            }
        }, true);
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearRows();
    }

    void ShowModerators(ArrayList mods)
    {
        ClearRows();
        if (mods != null)
        {
            for (int i = 0; i < mods.Count; i++)
            {
                Hashtable mod = mods[i] as Hashtable;
                string name = string.Empty;
                string language = string.Empty;
                DatabaseTools.UpdateData(mod, "mod_name", ref name);
                DatabaseTools.UpdateData(mod, "mod_language", ref language);
                // Entries with no name add no row.
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                GameObject go = NGUITools.AddChild(grid.gameObject, modTemplate.gameObject);
                go.SetActive(true);
                // A moderator named "Alex" with language "en" reads "Alex (en)"; with no language,
                // just "Alex".
                go.GetComponent<UILabel>().text = string.IsNullOrEmpty(language) ? name : string.Format("{0} ({1})", name, language);
                UIEventListener.Get(go).onClick = OnModClick;
                _modNames[go] = name;
                _rows.Add(go);
            }
        }
        // The empty-list tip appears when the reply was null or no entry had a name.
        noModTip.SetActive(_rows.Count == 0);

        // The grid is repositioned after the children are added, then the scroll view is reset so
        // the list starts from its beginning.
        grid.repositionNow = true;
        grid.Reposition();
        scrollView.ResetPosition();
    }

    void OnModClick(GameObject go)
    {
        string name;
        if (_modNames.TryGetValue(go, out name))
        {
            // The popup closes before the mail composer opens.
            UIManager.inst.ClosePopup(ID);
            PlayerData.inst.mail.ComposeMail(new List<string> { name });
        }
    }

    void ClearRows()
    {
        for (int i = 0; i < _rows.Count; i++)
        {
            // Each row is deactivated before Destroy, because Destroy takes effect at the end of
            // the frame; hiding it at once keeps the old row from showing until then.
            _rows[i].SetActive(false);
            Destroy(_rows[i]);
        }
        _rows.Clear();
        _modNames.Clear();
    }

    public void OnCloseBtnClicked()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
