/*
 * Shows one festival activity from config, chosen by the internal id in Params. It sets the dialog
 * title, inner title and description, and fills up to four item slots. Slots whose item id is 0
 * are hidden. After filling, the item and main tables are laid out again, the five content rows
 * get x set to 0, and the title and description labels are moved to x -1150. OnHide releases the
 * icons of active slots. Reset fills the serialized references by looking up fixed child paths
 * under "Content".
 */
using I2.Loc;
using UI;
using UnityEngine;

public class ActivityFestivalDlg : Dialog
{
    public class Params : DialogParameter
    {
        public long festivalActivetyInternalId;
    }

    protected class Data
    {
        public long id;
    }

    [System.Serializable]
    protected class Panel
    {
        /// <summary>
        /// Four item slots and five content rows. Reset builds arrays of exactly these sizes, and
        /// the show loops index up to these counts.
        /// </summary>
        public const int MAX_SLOT_COUNT = 4;
        public const int ITEM_COUNT = 5;
        public UILabel dlgTitle;
        public Transform container;
        public UITable table;
        public UITable itemTable;
        public UILabel title;
        public UILabel description;
        public Transform[] items;
        public ActivityFestivalItemSlot[] slots = new ActivityFestivalItemSlot[MAX_SLOT_COUNT];
    }

    [SerializeField]
    private Panel panel;
    private Data data = new Data();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Params prm = orgParam as Params;
        // The caller must pass Params. If the id has no config entry, the panel keeps its previous
        // content.
        data.id = prm.festivalActivetyInternalId;

        FestivalInfo festivalInfo = ConfigManager.inst.DB_FestivalActives.GetData(data.id);
        if (festivalInfo != null)
        {
            panel.dlgTitle.text = festivalInfo.Loc_outTitle;

            panel.title.text = Utils.XLAT(festivalInfo.innerTitleId);
            panel.description.text = Utils.XLAT(festivalInfo.innerDescriptionId);

            // innerItems must hold at least four entries. An entry of 0 marks an empty slot.
            for (int i = 0; i < Panel.MAX_SLOT_COUNT; ++i)
            {
                if (festivalInfo.innerItems[i] != 0)
                {
                    panel.slots[i].gameObject.SetActive(true);
                    panel.slots[i].Setup(festivalInfo.innerItems[i]);
                }
                else
                {
                    panel.slots[i].gameObject.SetActive(false);
                }
            }

            // Slots are toggled first, so the item table lays out only the visible ones.
            panel.itemTable.Reposition();
            panel.table.repositionNow = true;

            for (int i = 0; i < Panel.ITEM_COUNT; ++i)
            {
                panel.items[i].localPosition = new Vector3(0, panel.items[i].localPosition.y, panel.items[i].localPosition.z);
            }

            panel.title.transform.localPosition = new Vector3(-1150, panel.title.transform.localPosition.y, panel.title.transform.localPosition.z);
            panel.description.transform.localPosition = new Vector3(-1150, panel.title.transform.localPosition.y, panel.title.transform.localPosition.z);
        }
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        // Only slots still active have icons from Setup to release.
        for (int i = 0; i < panel.slots.Length; ++i)
        {
            if (panel.slots[i].gameObject.activeSelf)
            {
                panel.slots[i].Release();
            }
        }
    }

    public void Reset()
    {
        GameObject go = this.transform.Find("Content/Btn_Full_Screen_Back").gameObject;
        uiManagerPanel.BT_Back = go.GetComponent<UIButton>();

        go = this.transform.Find("Content/Btn_Full_Screen_Close").gameObject;
        uiManagerPanel.BT_Close = go.GetComponent<UIButton>();

        go = this.transform.Find("Content/Full_Screen_Panel_Titled/Label").gameObject;
        panel.dlgTitle = go.GetComponent<UILabel>();

        go = this.transform.Find("Content/Panel").gameObject;
        panel.container = go.transform;

        go = this.transform.Find("Content/Panel/Table").gameObject;
        panel.table = go.GetComponent<UITable>();

        go = this.transform.Find("Content/Panel/Table/0_event_title").gameObject;
        panel.title = go.GetComponent<UILabel>();

        panel.slots = new ActivityFestivalItemSlot[Panel.MAX_SLOT_COUNT];
        for (int i = 0; i < Panel.MAX_SLOT_COUNT; ++i)
        {
            go = this.transform.Find("Content/Panel/Table/2_items/itemSlot" + i).gameObject;

            panel.slots[i] = go.GetComponent<ActivityFestivalItemSlot>();
        }

        go = this.transform.Find("Content/Panel/Table/4_event_description").gameObject;
        panel.description = go.GetComponent<UILabel>();
        // The order matches the numeric prefixes of the table's rows. itemTable is not set here.
        panel.items = new Transform[5];
        panel.items[0] = this.transform.Find("Content/Panel/Table/0_event_title");
        panel.items[1] = this.transform.Find("Content/Panel/Table/1_item_title");
        panel.items[2] = this.transform.Find("Content/Panel/Table/2_items");
        panel.items[3] = this.transform.Find("Content/Panel/Table/3_event_description_title");
        panel.items[4] = this.transform.Find("Content/Panel/Table/4_event_description");
    }
}
