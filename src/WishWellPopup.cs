/*
 * The main wish well popup, with one wish button per resource. OnShow hides every button and
 * requests Wishing:loadData. That reply, like the result of using a wish well gem item, goes
 * through OnHandlePayload, which decodes it into WishWellPayload and rebuilds the UI. A successful
 * wish on any button calls OnWish, which spawns the result animation and refreshes without
 * resetting the scroll. The banner texture is built in OnOpen and released in OnHide.
 */
using System.Collections;
using I2.Loc;
using UI;
using UnityEngine;

public class WishWellPopup : Popup
{
    public const string ITEM_WISH_WELL_GEM = "item_wish_well_gem";

    public UITexture m_GemIcon;
    public UITexture m_Banner;
    public UILabel m_GemCount;
    public UIButton m_AddButton;
    public WishWellItemRenderer[] m_WishWellItems;
    public GameObject m_AnimControlPrefab;
    public GameObject m_RootNode;
    public UIScrollView m_ScrollView;
    public UIGrid m_Grid;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        BuilderFactory.Instance.Build(
            m_Banner,
            "Texture/GUI_Textures/wishing_well_top_banner",
            null,
            true,
            false,
            true
            );
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        BuilderFactory.Instance.Release(m_Banner);
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // Buttons stay hidden until the reply is handled, so none shows counts from before it.
        for(int i = 0; i < m_WishWellItems.Length; i++)
        {
            WishWellItemRenderer wishWellItemRenderer = m_WishWellItems[i];
            wishWellItemRenderer.gameObject.SetActive(false); 
        }
        MessageHub.inst.GetPortByAction("Wishing:loadData").SendRequest(OnHandlePayload);
    }

    public void OnCloseButtonPressed()
    {
        UIManager.inst.CloseAllPopup();
    }

    public void OnAddButtonPressed()
    {
        UseItemPopup.Parameter param = new UseItemPopup.Parameter();
        param.itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(ITEM_WISH_WELL_GEM);
        // The item popup's result is routed into OnHandlePayload, the same path as loadData.
        param.callback = OnHandlePayload;

        UIManager.inst.OpenPopup("UseItemPopup", param);
    }

    private void OnHandlePayload(bool ret, object data)
    {
        // A failed reply leaves the UI as it was, including hidden buttons on the first load.
        if (ret)
        {
            WishWellPayload.Instance.Decode(data as Hashtable);
            UpdateUI(true);
        }
    }

    private void UpdateUI(bool needResetScrollView = false)
    {
        BuilderFactory.Instance.HandyBuild(
            m_GemIcon,
            "Texture/ItemIcons/item_wishing_well_gem",
            null,
            true,
            false);
        long gemCount = ItemBag.Instance.GetItemCount(ITEM_WISH_WELL_GEM);
        // The label shows the free wish gems from the payload, while gemCount above is the number
        // of gem items in the bag.
        m_GemCount.text = string.Format("{0} : {1}", ScriptLocalization.Get("id_uppercase_free"), Utils.FormatThousands(WishWellPayload.Instance.gems.ToString()));
        // The add button appears only when no free wishes remain and the bag holds at least one
        // gem item.
        m_AddButton.gameObject.SetActive(WishWellPayload.Instance.gems == 0 && gemCount > 0);

        // Stronghold levels needed per button, in the order food, wood, ore, silver, steel; config
        // values replace these defaults when present. m_WishWellItems is indexed by the same
        // positions, so it must hold at most five items in this order.
        int[] levelUnLock = new int[] { 1, 1, 10, 15, 8 };
        GameConfigInfo info = ConfigManager.inst.DB_GameConfig.GetData("stronghold_level_unlock_food");
        if (info != null)
        {
            levelUnLock[0] = info.ValueInt;
        }

        info = ConfigManager.inst.DB_GameConfig.GetData("stronghold_level_unlock_wood");
        if (info != null)
        {
            levelUnLock[1] = info.ValueInt;
        }

        info = ConfigManager.inst.DB_GameConfig.GetData("stronghold_level_unlock_ore");
        if (info != null)
        {
            levelUnLock[2] = info.ValueInt;
        }

        info = ConfigManager.inst.DB_GameConfig.GetData("stronghold_level_unlock_silver");
        if (info != null)
        {
            levelUnLock[3] = info.ValueInt;
        }

        info = ConfigManager.inst.DB_GameConfig.GetData("stronghold_level_unlock_steel");
        if (info != null)
        {
            levelUnLock[4] = info.ValueInt;
        }

        long hostPlayerStrongholdLevel = PlayerData.inst.CityData.mStronghold.mLevel;
        for (int i = 0; i < m_WishWellItems.Length; i++)
        {

            WishWellItemRenderer wishWellItemRenderer = m_WishWellItems[i];
            wishWellItemRenderer.UpdateUI(OnWish);
            // With stronghold level 10 and the defaults, food, wood, ore (10) and steel (8) show,
            // while silver (15) stays hidden.
            wishWellItemRenderer.gameObject.SetActive(hostPlayerStrongholdLevel >= levelUnLock[i]);
        }

        m_Grid.Reposition();
        // Only payload replies reset the scroll; the refresh after a wish keeps the current
        // position.
        if (needResetScrollView)
        {
            m_ScrollView.ResetPosition();
        }
    }

    private void OnWish()
    {
        // Each wish spawns a new animation object under m_RootNode;
        // WishWellAnimController.OnFinished destroys it.
        GameObject anim = GameObject.Instantiate<GameObject>(m_AnimControlPrefab);
        anim.transform.parent = m_RootNode.transform;
        anim.transform.localScale = Vector3.one;

        long quantity = 0;
        string category = WishWellPayload.Instance.GetCategoryAndQuantity(out quantity);
        WishWellAnimController wishWellAnimController = anim.GetComponent<WishWellAnimController>();
        wishWellAnimController.SetData(category, quantity, WishWellPayload.Instance.critical);

        UpdateUI();
    }
}
