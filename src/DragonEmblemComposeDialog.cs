/*
 * Hosts the compose screen. OnShow reads the optional parameter, picks the tab (0 by default),
 * prepares the content, shows the current essence and loads the tab's list, and only then hooks
 * events; OnHide undoes this in reverse. A tab change reloads the manager's list for that tab
 * index, which is also passed on as the slot index. User-data changes refresh the essence label
 * only for the local player. The buttons open the handbook popup or the smelt dialog, or return to
 * the skill config dialog.
 */
using UI;
using DB;
using UnityEngine;
using System.Collections.Generic;

public class DragonEmblemComposeDialog : Dialog
{
    public class Parameter : DialogParameter
    {
        public long currentSelectInfoID;
        /// <summary>
        /// -1 opens on the first tab.
        /// </summary>
        public int index = -1;
        public int slotIndex = -1;
    }

    public DragonEmblemComposeTabBar tabBar;
    public DragonEmblemComposeContent content;
    public UIButton buttonBack;

    public UILabel labelEssense;

    private List<DragonEmblemComponentData> currentList;
    private long currentSelectInfoID;
    private int index = -1;
    private int slotIndex = -1;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        if (orgParam != null)
        {
            Parameter param = orgParam as Parameter;
            index = param.index;
            currentSelectInfoID = param.currentSelectInfoID;
            slotIndex = param.slotIndex;
        }

        // The tab is set while tabBar.OnSelectedHandler is still unset, so any selection event
        // raised here is dropped and the list is loaded once below.
        if (index != -1)
        {
            tabBar.SelectedIndex = index;
        }
        else
        {
            tabBar.SelectedIndex = 0;
        }
        content.Init();
        OnUserDataChanged(PlayerData.inst.uid);
        HandleTabSelected(tabBar.SelectedIndex);
        AddEventHandler(); // must call this after everything done

    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        RemoveEventHandler();
        content.Dispose();
        base.OnHide(orgParam);
    }

    private void HandleTabSelected(int index)
    {
        // Reads the bar's current index rather than the argument; the argument is only stored.
        List<DragonEmblemComponentData> newDataList = DragonEmblemManager.Instance.GetComponentDataList(tabBar.SelectedIndex);
        content.UpdateContent(newDataList, tabBar.SelectedIndex);
        this.index = index;
    }

    private void AddEventHandler()
    {
        tabBar.OnSelectedHandler = HandleTabSelected;
        // Removing before adding keeps a repeated show from subscribing twice.
        DBManager.inst.DB_User.onDataChanged -= OnUserDataChanged;
        DBManager.inst.DB_User.onDataChanged += OnUserDataChanged;
        UIEventListener.Get(buttonBack.gameObject).onClick = OnBack;
    }

    private void RemoveEventHandler()
    {
        UIEventListener.Get(buttonBack.gameObject).onClick = null;
        tabBar.OnSelectedHandler = null;
        DBManager.inst.DB_User.onDataChanged -= OnUserDataChanged;
    }

    private void OnDragonDataChanged(long uid)
    {
        OnUserDataChanged(uid);
    }

    private void OnUserDataChanged(long uid)
    {
        // Ignores data changes for any other user.
        if (uid != PlayerData.inst.uid)
        {
            return;
        }
        labelEssense.text = PlayerData.inst.userData.EmblemEssence.ToString();
    }

    public void OnHandbookClick()
    {
        UIManager.inst.OpenPopup("DragonEmblem/DragonEmblemHandbookPopup", null);
    }

    public void OnSmeltClick()
    {
        UIManager.inst.OpenDlg("DragonEmblem/DragonEmblemSmeltDlg", null);
    }

    private void OnBack(GameObject go)
    {
        // Closes this dialog first, then opens the skill config dialog.
        UIManager.inst.CloseDlg();
        UIManager.inst.OpenDlg("Dragon/DragonSkillConfigDialog", null);
    }

}
