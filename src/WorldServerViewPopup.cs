/*
 * Drives the kingdom-selection panel shown over the world map. WorldServerView sets up three
 * sub-views based on WorldSystem's display state: a list view, a relocation rules view shown only
 * in the Relocation state, and a kingdom-number search box. The list view pools a fixed set of
 * rows under NGUI wrap containers and fills them from either WorldMapData's kingdom list or the
 * relocation data list. Selecting a kingdom moves the camera through WorldMap.GotoK, and Join
 * starts a move to another kingdom after several checks. Each Init that wires UI events has a
 * Dispose that clears them.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using KingdomMap;

public class WorldServerDescView : MonoBehaviour
{
    public UILabel LabelCondition;
    public UITable TableContent;
    public UIButton ButtonHelp;

    public void Init()
    {
        StringBuilder sb = new StringBuilder();


        bool bFortress = ServerRelocationManager.Instance.CheckFortress();
        bool bAlliance = ServerRelocationManager.Instance.CheckAlliance();
        bool bKingdom = ServerRelocationManager.Instance.CheckKingdom();
        bool bMarch = ServerRelocationManager.Instance.CheckMarch();
        bool bAuction = ServerRelocationManager.Instance.CheckAuction();

        // Fills the condition text's numbered slots. Slot 0 is the stronghold level, and slots 1
        // to 5 show achieved or not-achieved for the fortress, alliance, kingdom, march and
        // auction checks, in that order.
        LabelCondition.text = Utils.XLAT("event_relocate_stronghold_size_name",
            "0", ActivityManager.Intance.OutRelocationData.StrongholdLevel.ToString(),
            "1", bFortress ? Utils.XLAT("event_relocate_confirm_achieved_status") : Utils.XLAT("event_relocate_confirm_not_achieved_status"),
            "2", bAlliance ? Utils.XLAT("event_relocate_confirm_achieved_status") : Utils.XLAT("event_relocate_confirm_not_achieved_status"),
            "3", bKingdom ? Utils.XLAT("event_relocate_confirm_achieved_status") : Utils.XLAT("event_relocate_confirm_not_achieved_status"),
            "4", bMarch ? Utils.XLAT("event_relocate_confirm_achieved_status") : Utils.XLAT("event_relocate_confirm_not_achieved_status"),
            "5", bAuction ? Utils.XLAT("event_relocate_confirm_achieved_status") : Utils.XLAT("event_relocate_confirm_not_achieved_status"));

        UIEventListener.Get(ButtonHelp.gameObject).onClick = OnHelpClick;
    }

    /// <summary>
    /// Unity calls Start once before the component's first Update, so the table is laid out at that
    /// point.
    /// </summary>
    private void Start()
    {
        TableContent.Reposition();
    }

    public void Dispose()
    {
        UIEventListener.Get(ButtonHelp.gameObject).onClick = null;
    }

    private void OnHelpClick(GameObject go)
    {
        // The help text gets the same stronghold level as slot 0 of its description.
        Dictionary<string, string> descParam = new Dictionary<string, string>()
        {
            {"0",ActivityManager.Intance.OutRelocationData.StrongholdLevel.ToString()},
        };

        UI.UIManager.inst.OpenPopup("HelpPopup", new HelpPopup.Parameter
        {
            id = "help_event_relocate",
            descParam = descParam,
        });
    }
}

public class WorldServerListItem : MonoBehaviour
{
    /// <summary>
    /// Receives the row's kid on click. The list view sets it again each time the row is reused.
    /// </summary>
    public System.Action<long> CallbackSelect;

    public UILabel LabelKID;
    public UILabel LabelKing;
    public UILabel LabelKingName;

    private WonderData data;

    public void Init()
    {
        UIEventListener.Get(gameObject).onClick = OnItemClick;
    }

    public void Dispose()
    {
        UIEventListener.Get(gameObject).onClick = null;
    }

    public void SetData(WonderData data)
    {
        this.data = data;

        LabelKID.text = string.Format("{0}#{1}", Utils.XLAT("id_kingdom_colon"), data.kid.ToString());

        // A positive colonized_by id marks the kingdom as occupied. The label then switches to the
        // occupant text in red, and the name slot shows the occupying kingdom's number. Otherwise
        // an empty king name falls back to the "id_none" text.
        LabelKing.text = data.kingdomColonizedBy > 0 ? Utils.XLAT("throne_instruction_occupant_name") : Utils.XLAT("id_king");

        if (data.kingdomColonizedBy > 0)
        {
            LabelKing.color = ColorConstant.Red;
            LabelKingName.text = string.Format("{0}#{1}", Utils.XLAT("id_kingdom"), data.kingdomColonizedBy.ToString());
        }
        else
        {
            LabelKing.color = ColorConstant.Khaki;
            LabelKingName.text = !string.IsNullOrEmpty(data.kingName) ? data.kingName : Utils.XLAT("id_none");
        }
    }

    private void OnItemClick(GameObject go)
    {
        if (CallbackSelect != null)
        {
            CallbackSelect(data.kid);
        }
    }
}

public class WorldServerListView : MonoBehaviour
{
    public UILabel LabelTitle;
    public UILabel LabelTime;
    public UIButton ButtonFold;
    public UIButton ButtonUnfold;

    /// <summary>
    /// Init creates MAX_ITEM_COUNT rows per list. UIWrapContent recycles them while scrolling and
    /// calls the init callbacks below to refill each one.
    /// </summary>
    public WorldServerListItem ListItemTemplate;
    public UIScrollView ListScrollView;
    public UIWrapContent ListWrapItem;

    public WorldServerRelocationItem RelocationItemTemplate;
    public UIScrollView RelocationScrollView;
    public UIWrapContent RelocationWrapItem;

    public int MAX_ITEM_COUNT = 10;
    public float LIST_WIDTH = 840;

    /// <summary>
    /// Set in Init. SetData shows the kingdom list only in the List state, and the relocation list
    /// in every other state.
    /// </summary>
    private WorldSystem.State state;

    private List<WorldServerListItem> listItemList = new List<WorldServerListItem>();
    private List<WorldServerRelocationItem> relocationItemList = new List<WorldServerRelocationItem>();

    private bool isFold = false;

    public void Init(WorldSystem.State state)
    {
        this.state = state;

        // Both pools are built up front and stay hidden, along with their templates, until SetData
        // picks which list to show.
        for (int i = 0; i < MAX_ITEM_COUNT; i++)
        {
            WorldServerListItem serverItem = GameObject.Instantiate(ListItemTemplate.gameObject).GetComponent<WorldServerListItem>();
            serverItem.transform.parent = ListWrapItem.transform;
            serverItem.transform.localPosition = Vector3.zero;
            serverItem.transform.localScale = Vector3.one;
            serverItem.Init();
            listItemList.Add(serverItem);
        }
        ListScrollView.gameObject.SetActive(false);
        ListItemTemplate.gameObject.SetActive(false);

        for (int i = 0; i < MAX_ITEM_COUNT; i++)
        {
            WorldServerRelocationItem relocationItem = GameObject.Instantiate(RelocationItemTemplate.gameObject).GetComponent<WorldServerRelocationItem>();
            relocationItem.transform.parent = RelocationWrapItem.transform;
            relocationItem.transform.localPosition = Vector3.zero;
            relocationItem.transform.localScale = Vector3.one;
            relocationItem.Init();
            relocationItemList.Add(relocationItem);
        }
        RelocationScrollView.gameObject.SetActive(false);
        RelocationItemTemplate.gameObject.SetActive(false);

        string timeStr = string.Format("{0} ~ {1}", Utils.FormatTimeYYYYMMDD(ActivityManager.Intance.OutRelocationData.StartTime, "/"), Utils.FormatTimeYYYYMMDD(ActivityManager.Intance.OutRelocationData.EndTime, "/"));
        LabelTime.text = state == WorldSystem.State.Relocation ? timeStr : string.Empty;

        ListWrapItem.onInitializeItem = OnInitListItem;
        RelocationWrapItem.onInitializeItem = OnInitRelocationItem;

        UIEventListener.Get(ButtonFold.gameObject).onClick = OnFoldClick;
        UIEventListener.Get(ButtonUnfold.gameObject).onClick = OnFoldClick;

        // Fold toggles, so setting true first leaves the panel unfolded after Init whatever its
        // earlier state. isFold ends false, the fold button is shown, and the panel spans
        // LIST_WIDTH from its anchor target's left edge.
        isFold = true;
        Fold();
    }

    public void Dispose()
    {
        for (int i = 0; i < listItemList.Count; i++)
        {
            listItemList[i].Dispose();
        }
        for (int i = 0; i < relocationItemList.Count; i++)
        {
            relocationItemList[i].Dispose();
        }

        ListWrapItem.onInitializeItem = null;
        RelocationWrapItem.onInitializeItem = null;
        UIEventListener.Get(ButtonFold.gameObject).onClick = null;
        UIEventListener.Get(ButtonUnfold.gameObject).onClick = null;
    }

    public void SetData()
    {
        bool bShow = state == WorldSystem.State.List;
        if (bShow)
        {
            List<WonderData> wonderList = WorldMapData.Instance.Wonderlist;

            // Row indices run from 0 down to -(count + 1), and the callbacks use their absolute
            // value. With 5 kingdoms, realIndex covers 0 to -6: indices 0 to 4 get data, and 5 and
            // 6 are hidden.
            ListWrapItem.minIndex = -(wonderList.Count + 1);
            ListWrapItem.maxIndex = 0;
        }
        else
        {
            List<ServerRelocationData> relocationList = ActivityManager.Intance.InRelocationData.DataList;

            RelocationWrapItem.minIndex = -(relocationList.Count + 1);
            RelocationWrapItem.maxIndex = 0;
        }

        // Exactly one list and its wrap container are visible, and that list's scroll position is
        // reset.
        ListScrollView.gameObject.SetActive(bShow);
        ListWrapItem.gameObject.SetActive(bShow);
        RelocationScrollView.gameObject.SetActive(!bShow);
        RelocationWrapItem.gameObject.SetActive(!bShow);

        if (bShow)
        {
            ListScrollView.ResetPosition();
        }
        else
        {
            RelocationScrollView.ResetPosition();
        }
    }

    private void OnInitListItem(GameObject go, int wrapIndex, int realIndex)
    {
        // With the range set in SetData, realIndex is zero or negative, so its absolute value is
        // the row's position in Wonderlist. Rows past the end are hidden rather than filled.
        int index = Mathf.Abs(realIndex);
        List<WonderData> wonderList = WorldMapData.Instance.Wonderlist;

        if (index >= wonderList.Count)
        {
            go.SetActive(false);
            return;
        }

        go.SetActive(true);

        if (0 <= index && index <= wonderList.Count - 1)
        {
            WonderData wonderData = wonderList[index];
            WorldServerListItem serverItem = go.GetComponent<WorldServerListItem>();
            serverItem.SetData(wonderData);
            // Callbacks are reassigned on every refill because the same GameObject is reused for
            // other rows.
            serverItem.CallbackSelect = OnItemClick;
        }

    }

    private void OnInitRelocationItem(GameObject go, int wrapIndex, int realIndex)
    {
        int index = Mathf.Abs(realIndex);
        List<ServerRelocationData> relocationList = ActivityManager.Intance.InRelocationData.DataList;

        if (index >= relocationList.Count)
        {
            go.SetActive(false);
            return;
        }

        go.SetActive(true);

        if (0 <= index && index <= relocationList.Count - 1)
        {
            ServerRelocationData relocationData = relocationList[index];
            WorldServerRelocationItem relocationItem = go.GetComponent<WorldServerRelocationItem>();
            relocationItem.SetData(relocationData);
            relocationItem.CallbackSelect = OnItemClick;
            relocationItem.CallbackJoin = OnJoinClick;
        }

    }

    private void OnItemClick(long kingdomID)
    {
        // The kingdom id goes to GotoK, which treats it as a 1-based position in the map's tiles.
        WorldSystem.Instance.WMap.GotoK((int)kingdomID, true);
    }

    /// <summary>
    /// Checks run in order. A full kingdom, or the player's current world, stops with a
    /// three-second toast. Failed relocation conditions return here without a toast. IsRelocating
    /// is set before the move request is sent.
    /// </summary>
    private void OnJoinClick(ServerRelocationData data)
    {
        if(WorldMapData.Instance.CheckKingdomFull(data.WorldID))
        {
            UI.UIManager.inst.toast.Show(Utils.XLAT("toast_event_relocate_kingdom_full"), null, 3f, false);
            return;
        }
        if(data.WorldID == PlayerData.inst.userData.world_id)
        {
            UI.UIManager.inst.toast.Show(Utils.XLAT("toast_event_relocate_already_here"), null, 3f, false);
            return;
        }

        if (!ServerRelocationManager.Instance.CheckRelocationConditions())
        {
            return;
        }

        ServerRelocationManager.Instance.IsRelocating = true;
        ServerRelocationManager.Instance.GoToOtherKingdom(data.WorldID);
    }

    private void OnFoldClick(GameObject go)
    {
        Fold();
    }

    /// <summary>
    /// When folded, both anchors shift left by LIST_WIDTH, so with 840 the panel runs from 840
    /// units left of the target's left edge up to that edge. When unfolded, it runs from that edge
    /// to 840 units right of it. Only the button for the opposite action is shown.
    /// </summary>
    private void Fold()
    {
        isFold = !isFold;
        Utils.SetActive(ButtonFold.gameObject, !isFold);
        Utils.SetActive(ButtonUnfold.gameObject, isFold);

        var uiWidget = GetComponent<UIWidget>();
        if (isFold)
        {
            uiWidget.leftAnchor.Set(0, -LIST_WIDTH);
            uiWidget.rightAnchor.Set(0, 0f);
        }
        else
        {
            uiWidget.leftAnchor.Set(0, 0);
            uiWidget.rightAnchor.Set(0, LIST_WIDTH);
        }
    }
}

public class WorldServerRelocationItem : MonoBehaviour
{
    public System.Action<long> CallbackSelect;
    public System.Action<ServerRelocationData> CallbackJoin;

    public UILabel LabelKID;
    public UILabel LabelState;
    public UILabel LabelFull;
    public UIButton ButtonJoin;

    private ServerRelocationData data;

    public void Init()
    {
        UIEventListener.Get(gameObject).onClick = OnItemClick;
        UIEventListener.Get(ButtonJoin.gameObject).onClick = OnJoinClick;
    }

    public void Dispose()
    {
        UIEventListener.Get(gameObject).onClick = null;
        UIEventListener.Get(ButtonJoin.gameObject).onClick = null;
    }

    public void SetData(ServerRelocationData data)
    {
        this.data = data;

        LabelKID.text = string.Format("{0}#{1}", Utils.XLAT("id_kingdom_colon"), data.WorldID.ToString());

        LabelState.text = ServerRelocationManager.Instance.GetKingdomStateStr(data.State);

        // A kingdom missing from WorldMapData's active list counts as not full.
        bool bFull = WorldMapData.Instance.CheckKingdomFull(data.WorldID);
        LabelFull.gameObject.SetActive(bFull);

        // Join is hidden for the world the player already belongs to.
        ButtonJoin.gameObject.SetActive(data.WorldID != PlayerData.inst.userData.world_id);
    }

    private void OnItemClick(GameObject go)
    {
        if (CallbackSelect != null)
        {
            CallbackSelect(data.WorldID);
        }
    }

    private void OnJoinClick(GameObject go)
    {
        if (CallbackJoin != null)
        {
            CallbackJoin(data);
        }
    }
}

public class WorldServerSearchView : MonoBehaviour
{
    public UIInput InputKingdomID;
    public UIButton ButtonSearch;

    public void Init()
    {
        InputKingdomID.value = PlayerData.inst.userData.world_id.ToString();

        InputKingdomID.onSubmit.Add(new EventDelegate(OnInputSubmit));

        UIEventListener.Get(ButtonSearch.gameObject).onClick = OnSearchClick;
    }


    public void Dispose()
    {
        // Clears every submit delegate on the input, not only the one added in Init.
        InputKingdomID.onSubmit.Clear();

        UIEventListener.Get(ButtonSearch.gameObject).onClick = null;
    }

    private void OnSearchClick(GameObject go)
    {
        GoToKingdom();
    }

    private void OnInputSubmit() //Click IME Submit
    {
        GoToKingdom();
    }

    private void GoToKingdom()
    {
        // Empty input is ignored without a message. Otherwise the number must parse and lie in
        // 1..kingdom count. With 20 kingdoms, "7" moves the camera, while "21", "0" or "abc" show
        // a toast.
        if (!string.IsNullOrEmpty(InputKingdomID.value))
        {
            int kingdomID = 0;
            int totalKingdomNum = WorldMapData.Instance.Wonderlist.Count;

            if (int.TryParse(InputKingdomID.value, out kingdomID) && 1 <= kingdomID && kingdomID <= totalKingdomNum)
            {
                WorldSystem.Instance.WMap.GotoK(kingdomID, true);
            }
            else
            {
                UI.UIManager.inst.toast.Show(Utils.XLAT("toast_enter_kingdom_number"), null, 3f, false);
            }
        }
    }
}

public class WorldServerView : MonoBehaviour
{
    public WorldServerListView listView;
    public WorldServerDescView descView;
    public WorldServerSearchView searchView;
    public UIButton ButtonHelp;

    public void Init()
    {
        listView.Init(WorldSystem.Instance.DisplayState);

        // The rules view is shown and initialised only in the Relocation state; the search box is
        // set up in every state.
        bool bDesc = WorldSystem.Instance.DisplayState == WorldSystem.State.Relocation;
        descView.gameObject.SetActive(bDesc);
        if (bDesc)
        {
            descView.Init();
        }

        searchView.Init();
    }

    public void Dispose()
    {
        listView.Dispose();
        descView.Dispose();
        searchView.Dispose();
    }

    /// <summary>
    /// Refreshes only the list view. Call it after Init, which sets the state and the row pools
    /// that SetData relies on.
    /// </summary>
    public void SetData()
    {
        listView.SetData();
    }
}
