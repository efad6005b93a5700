/*
 * Lists kingdom titles under tabs and shows the holder of title "1" as the king. A gift node is
 * shown only when the shown kingdom is the player's own world. OnShow reads the kingdom and
 * nominee IDs, turns on the first tab, sets up the row pool, subscribes to wonder data updates and
 * draws everything. OnHide releases the rows and unsubscribes. Picking a tab rebuilds the title
 * rows for that title type from pooled objects, leaving out title "1", which has its own king
 * area.
 */
using UI;
using DB;
using UnityEngine;
using System.Collections.Generic;

public class KingdomTitleDlg : Dialog
{
	public class Parameter : Dialog.DialogParameter
	{
		public long kingdomId;
		public long needNominateUserId;
    }
	public GameObject kingRootNode;
	public UILabel kingKingdom;
	public UILabel kingAlliance;
	public UILabel kingName;
	public UILabel kingdomText;
	public UITexture kingTexture;
    public UITexture titleBkgTexture;
    public GameObject giftPackageNode;
	public UIToggle[] tabCategories;
	public UIScrollView scrollView;
	public UIGrid grid;
	public GameObject itemPrefab;
	public GameObject itemRoot;

    private long kingdomId;
    private long needNominateUserId;
	private Dictionary<int, KingdomTitleSlotRenderer> itemDict = new Dictionary<int, KingdomTitleSlotRenderer>();
	private GameObjectPool itemPool = new GameObjectPool();
	/// <summary>
	/// The value -1 means no tab has been drawn through the toggle yet, so the first toggle call
	/// with a valid index rebuilds the list.
	/// </summary>
	private int curPickedTab = -1;

    public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		Parameter parameter = orgParam as Parameter;

		if (parameter != null) {
            kingdomId = parameter.kingdomId;
            needNominateUserId = parameter.needNominateUserId;
		}

		// Tab 0 is switched on before drawing so GetPickedTabIndex finds a selection, and the pool
		// must be initialized before CreateItemRenderer takes rows from it.
		tabCategories [0].value = true;
		itemPool.Initialize(itemPrefab, itemRoot);

        AddEventHandler();

        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);

		ClearData();

        RemoveEventHandler();
    }

    public void OnTabToggleUpdate()
	{
        int pickedIndex = GetPickedTabIndex();
        // An index of -1 (no toggle on) or the tab already shown is ignored, so the list is
        // rebuilt only on a real change.
        if (pickedIndex != curPickedTab && pickedIndex >= 0)
        {
            curPickedTab = pickedIndex;
            ShowWonderTitleContent(curPickedTab);
        }
    }

    public void OnKingPortraitPressed()
    {
        WonderTitleInfo wonderTitleInfo = ConfigManager.inst.DB_WonderTitle.Get("1");
        if (wonderTitleInfo != null && wonderTitleInfo.IsNominated)
        {
            UserData userData = DBManager.inst.DB_User.Get(wonderTitleInfo.NominatedUser.UserId);
            KingdomTitleInfoPopup.Parameter parameter = new KingdomTitleInfoPopup.Parameter();
            // The popup gets the king's world_id when that user is in the local user table, and 0
            // otherwise.
            parameter.kingdomId = userData != null ? userData.world_id : 0L;
            parameter.wonderTitleInfo = wonderTitleInfo;
            parameter.showKingBenefit = true;
            UIManager.inst.OpenPopup("Wonder/KingdomTitleInfoPopup", parameter);
        }
    }

    public void OnKingsGiftBtnPressed()
    {
        UIManager.inst.OpenDlg("Wonder/WonderGiftDlg",
                      null,
                      true, true, true);
    }

    private int GetPickedTabIndex()
	{
		for (int i = 0; i < tabCategories.Length; i++) {
			if (tabCategories [i].value) {
				return i;
			}
		}

		return -1;
	}

	private void UpdateUI()
	{
        ShowKingContent();
        // This falls back to tab 0 when no toggle is on. curPickedTab is not set here, so a later
        // toggle to the same index still rebuilds the rows.
        ShowWonderTitleContent(Mathf.Max(GetPickedTabIndex(), 0));
        ShowGiftContent();
    }

    private void ShowGiftContent()
    {
        NGUITools.SetActive(giftPackageNode, (kingdomId == PlayerData.inst.userData.world_id));
    }

    private void ShowKingContent()
	{
		WonderTitleInfo wonderTitleInfo = ConfigManager.inst.DB_WonderTitle.Get("1");
		if (wonderTitleInfo != null) {
			if (wonderTitleInfo.IsNominated) {
                // The label shows the dialog's own kingdom ID, not a value read from the nominated
                // user.
                kingKingdom.text = kingdomId.ToString();
				kingName.text = wonderTitleInfo.NominatedUser.UserName;
				kingAlliance.text = wonderTitleInfo.NominatedUser.AllianceName;
                kingdomText.text = Utils.XLAT("id_kingdom") + ":";

				BuilderFactory.Instance.HandyBuild(kingTexture, string.Format("Texture/Hero/player_portrait_{0}", wonderTitleInfo.NominatedUser.Portrait), null, true, false);
				NGUITools.SetActive (kingRootNode, true);
			} else {
				NGUITools.SetActive (kingRootNode, false);
			}
		}
	}

    private void ShowWonderTitleContent(int titleType = 0)
	{
		ClearData();

        // Type 0 gets the positive background and any other type gets the negative one.
        string fileName = titleType == 0 ? "image_kingdom_title_positive" : "image_kingdom_title_negative";
        BuilderFactory.Instance.HandyBuild(titleBkgTexture, "Texture/Kingdom/" + fileName, null, false, false);

        List<WonderTitleInfo> wonderTitleInfoList = ConfigManager.inst.DB_WonderTitle.GetWonderTitleInfoListByType(titleType);
		if (wonderTitleInfoList != null) {
			for (int i = 0; i < wonderTitleInfoList.Count; i++) {
				if (wonderTitleInfoList[i].id != "1") {
					KingdomTitleSlotRenderer itemRenderer = CreateItemRenderer(wonderTitleInfoList[i]);
					// Keys are list positions, so skipping title "1" leaves a gap in the keys;
					// ClearData uses the dictionary only to release the rows.
					itemDict.Add(i, itemRenderer);
				}
			}
		}

		Reposition ();
	}

	private void ClearData()
	{
		foreach (var itemRenderer in itemDict) {
			itemRenderer.Value.ClearData();
            
            GameObject go = itemRenderer.Value.gameObject;

            go.SetActive (false);
            itemPool.Release(go);
		}

		itemDict.Clear();
		itemPool.Clear();
	}

    private void Reposition()
	{
		grid.repositionNow = true;
		grid.Reposition ();

		scrollView.ResetPosition();
        // The grid is repositioned before the scroll view is reset, so the reset works on the new
        // row layout.
        scrollView.gameObject.SetActive(false);
        scrollView.gameObject.SetActive(true);
    }

    private KingdomTitleSlotRenderer CreateItemRenderer(WonderTitleInfo wonderTitleInfo)
    {
        GameObject go = itemPool.AddChild(grid.gameObject);
        go.SetActive(true);

        KingdomTitleSlotRenderer kingdomTitleSlotRenderer = go.GetComponent<KingdomTitleSlotRenderer>();
        // Each row receives the kingdom and nominee IDs that came in the dialog parameter.
        kingdomTitleSlotRenderer.SetData(wonderTitleInfo, kingdomId, needNominateUserId);
        return kingdomTitleSlotRenderer;
    }

	// Delegate Functions
	private void OnWonderDataUpdated(WonderData wonderData)
	{
		// Any wonder data update redraws the king area, the picked tab's rows and the gift node.
		UpdateUI ();
	}

    private void AddEventHandler()
    {
        // This is paired with RemoveEventHandler in OnHide; without that, the event keeps a
        // reference to this dialog after it is hidden.
        DBManager.inst.DB_Wonder.onDataUpdate += OnWonderDataUpdated;
    }

    private void RemoveEventHandler()
    {
        DBManager.inst.DB_Wonder.onDataUpdate -= OnWonderDataUpdated;
    }
}
