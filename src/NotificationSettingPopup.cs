/*
 * Shows one toggle row for each notification category and saves a row's setting as soon as it is
 * clicked. NotificationSettingPopup.UpdateUI calls CreateItem(int) for ten fixed categories in a
 * set order. Each row is cloned from itemPrefab under the grid, gets its on/off state from
 * NotificationManager.IsOpen, and gets a localized title and description chosen by category.
 * NotificationSettingItem keeps its own flag and swaps which of its two sprites is visible. Its
 * click handler flips the flag and saves it under the row's type.
 */
using UnityEngine;
using UI;

public class NotificationSettingItem : MonoBehaviour
{
    public UILabel title;
    public UILabel desc;
    public UISprite selectedImg;
    public UISprite normalImg;
    /// <summary>
    /// Starts false, so setting Selected to false on a fresh row changes nothing and leaves both
    /// sprites as the prefab had them.
    /// </summary>
    bool _selected;
    [System.NonSerialized]
    public int type;
    public bool Selected
    {
        set
        {
            if (_selected != value)
            {
                _selected = value;
                // When the value changes, exactly one sprite is made active: selectedImg when on,
                // normalImg when off.
                NGUITools.SetActive(selectedImg.gameObject, _selected);
                NGUITools.SetActive(normalImg.gameObject, !_selected);
            }
        }
        get
        {
            return _selected;
        }
    }

    public void OnClickHandler()
    {
        // The flag is flipped first and the new value is then saved, so the stored setting matches
        // what the row now shows.
        Selected = !Selected;
        NotificationManager.Instance.SaveSetting(type, Selected);
    }
}

public class NotificationSettingPopup : Popup
{
    public UILabel title;
    public UIGrid grid;
    public UIScrollView scroll;
    public NotificationSettingItem itemPrefab;
    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup(ID);
    }

    NotificationSettingItem CreateItem()
    {
        // The clone is created as a child of the grid and then activated explicitly.
        GameObject go = NGUITools.AddChild(grid.gameObject, itemPrefab.gameObject);
        NGUITools.SetActive(go, true);
        NotificationSettingItem item = go.GetComponent<NotificationSettingItem>();
        return item;
    }




    void UpdateUI()
    {
        title.text = I2.Loc.ScriptLocalization.Get("id_notification_title", true);

        // The order of these calls sets the order of rows in the grid. A category left out here
        // gets no row.
        CreateItem((int)NotificationType.EWar);
        CreateItem((int)NotificationType.ETraining);
        CreateItem((int)NotificationType.EMail);
        CreateItem((int)NotificationType.EAlliance);
        CreateItem((int)NotificationType.EAllianceChat);
        CreateItem((int)NotificationType.EGve);
        CreateItem((int)NotificationType.EBlackmarketAuction);
        CreateItem((int)NotificationType.EWorldAuction);
        CreateItem((int)NotificationType.ETower);
        CreateItem((int)NotificationType.EMisc);
    }


    /// <summary>
    /// 不同的推送类型提供不同的文本
    /// </summary>
    /// <param name="type">Type.</param>
    void CreateItem(int type)
    {
        NotificationSettingItem inst = CreateItem();
        // Selected is set before type. This is harmless because the setter only swaps sprites and
        // does not save anything.
        inst.Selected = GetSelected(type);

        inst.title.text = GetTitle(type);
        inst.desc.text = GetDesc(type);
        inst.type = type;
    }

    /// <summary>
    /// Maps a category to a localization key and then translates it. A category that is not listed
    /// falls to default and keeps string.Empty as its key before the lookup.
    /// </summary>
    string GetTitle(int type)
    {
        string value = string.Empty;
        switch(type)
        {
            case (int)NotificationType.EAlliance:
                value = "notification_alliance_title";
                break;
            case (int)NotificationType.EMail:
                value = "notification_mail_title";
                break;
            case (int)NotificationType.ETraining:
                value = "notification_train_title";
                break;
            case (int)NotificationType.EWar:
                value = "notification_war_title";
                break;
            case (int)NotificationType.EMisc:
                value = "notification_misc_title";
                break;
            case (int)NotificationType.EAllianceChat:
                value = "notification_alliance_chat_title";
                break;
            case (int)NotificationType.EGve:
                value = "notification_gve_title";
                break;
            case (int)NotificationType.EBlackmarketAuction:
                value = "notification_auction_title";
                break;
            case (int)NotificationType.EWorldAuction:
                value = "notification_world_auction_title";
                break;
            case (int)NotificationType.ETower:
                // The tower row uses a general tower key instead of a notification_* key. Its
                // description key below follows the same pattern.
                value = "tower_name";
                break;
            default:
                break;
        }
        value = I2.Loc.ScriptLocalization.Get(value, true);
        return value;
    }

    /// <summary>
    /// Uses the same category mapping as GetTitle, but returns description keys. When a category is
    /// added, both switches must be extended together.
    /// </summary>
    string GetDesc(int type)
    {
        string value = string.Empty;
        switch (type)
        {
            case (int)NotificationType.EAlliance:
                value = "notification_alliance_desc";
                break;
            case (int)NotificationType.EMail:
                value = "notification_mail_desc";
                break;
            case (int)NotificationType.ETraining:
                value = "notification_train_desc";
                break;
            case (int)NotificationType.EWar:
                value = "notification_war_desc";
                break;
            case (int)NotificationType.EMisc:
                value = "notification_misc_desc";
                break;
            case (int)NotificationType.EAllianceChat:
                value = "notification_alliance_chat_desc";
                break;
            case (int)NotificationType.EGve:
                value = "notification_gve_desc";
                break;
            case (int)NotificationType.EBlackmarketAuction:
                value = "notification_auction_desc";
                break;
            case (int)NotificationType.EWorldAuction:
                value = "notification_world_auction_desc";
                break;
            case (int)NotificationType.ETower:
                value = "tower_crystal_mines_accept_notifications_description";
                break;
            default:
                break;
        }
        value = I2.Loc.ScriptLocalization.Get(value, true);
        return value;
    }

    bool GetSelected(int value)
    {
        return NotificationManager.Instance.IsOpen(value);
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        UpdateUI();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
    }
}
