/*
 * One goods slot in the magic store: it shows the reward item, its amount and the token price, and
 * turns a buy tap into a callback carrying the slot index. Init unpacks a Data object into Setup,
 * and the price turns red whenever the bag holds fewer cost items than the price, both at setup
 * and in RefreshCost. FlyIn and FlyOut slide the slot right by its own width, and FlyOut then
 * destroys it. Pressing or clicking the slot shows the reward item's tip.
 */
using System.Collections;
using I2.Loc;
using UnityEngine;
using UI;

public class MagicStoreItemSlot : DynamicReplaceItem
{
    [System.Serializable]
    protected class Panel
    {
        public UITexture icon;
        public UILabel slotName;
        public UILabel slotCount;
        public UISprite slotPirceIcon;
        public UILabel slotPrice;
        public UITexture costIcon;
        public Transform premiumIcon;
        public UITexture background;
        public Transform border;
        public Transform discountContainer;
        public UILabel discountCurPrice;
        public UILabel discountInitPrice;
        public UIButton BT_Buy;
        public GameObject effect;
    }

    /// <summary>
    /// Arguments passed through Init; inIndex is the zero-based position sent in buy callbacks.
    /// </summary>
    public class Data
    {
        public long itemInteranlId;
        public int inIndex;
        public System.Action<int> onBuyButtonClickEvent;
    }

    public System.Action<int> onBuyButtonClick;
    /// <summary>
    /// Reward item id, used to show item tips.
    /// </summary>
    private long itemId = 0;
    [SerializeField]
    protected Panel panel = null;
    /// <summary>
    /// Tints for discount levels 2, 3 and 4, in that order.
    /// </summary>
    private Color[] backgroundColer = new Color[]
    {
        new Color(34f / 255f, 142f / 255f, 53f / 255f),
        new Color(34f / 255f, 57f / 255f, 142f / 255f),
        new Color(64f / 255f, 33f / 255f, 142f / 255f),
    };
    /// <summary>
    /// Together with costValue, decides affordability in Setup, RefreshCost and OnBuyClick.
    /// </summary>
    private long costItemId;
    public long npcStoreItemInteranlId { get; private set; }
    public int index { get; private set; }
    /// <summary>
    /// Reads back the localized name that Setup wrote to the label.
    /// </summary>
    public string itemName
    {
        get
        {
            return panel.slotName.text;
        }
    }

    public string costType { get; private set; }
    public int costValue { get; private set; }
    float moveduration = 0.5f;

    public void OnItemPress()
    {
        // Press starts a delayed tip and release stops it, while a click shows it at once; all are
        // anchored to the border.
        Utils.DelayShowTip(itemId, panel.border);
    }

    public void OnItemRelese()
    {
        Utils.StopShowItemTip();
    }

    public void OnItemClickHandler()
    {
        Utils.ShowItemTip(itemId, panel.border);
    }

    public void Setup(long itemInteranlId, int inIndex, System.Action<int> onBuyButtonClickEvent = null)
    {
        index = inIndex;
        npcStoreItemInteranlId = itemInteranlId;

        MagicStoreInfo itemInfo = ConfigManager.inst.DB_MagicStore.GetData(itemInteranlId);
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(itemInfo.RewardItemId);
        // costInfo is used without a null check whenever the reward item exists, so configured
        // goods need a valid cost item.
        ItemStaticInfo costInfo = ConfigManager.inst.DB_Items.GetItem(itemInfo.CostItemId);
        // If the reward item is missing, the slot keeps its old visuals but still takes the new
        // index, goods id and callback.
        if (item != null)
        {
            BuilderFactory.Instance.HandyBuild(panel.icon, item.ImagePath, null);
            Utils.SetItemName(panel.slotName, item.internalId);
            Utils.SetItemBackground(panel.background, item.internalId);
            panel.slotCount.text = string.Format("x {0}", itemInfo.RewardValue);
            itemId = item.internalId;
            costItemId = costInfo.internalId;
            costValue = itemInfo.CostValue;
            BuilderFactory.Instance.HandyBuild(panel.costIcon, costInfo.ImagePath, null);
            panel.discountContainer.gameObject.SetActive(false);
            panel.slotPrice.gameObject.SetActive(true);
            panel.slotPrice.text = costValue.ToString();
            // White when the bag count reaches the price: a cost of 5 is white with 5 held and red
            // with 4.
            panel.slotPrice.color = ItemBag.Instance.GetItemCount(costItemId) >= costValue ? Color.white : Color.red;
        }
        onBuyButtonClick = onBuyButtonClickEvent;
    }

    /// <summary>
    /// Reads false and ignores writes when the panel or its button is unassigned.
    /// </summary>
    public bool ButtonEnable
    {
        get
        {
            if (panel != null && panel.BT_Buy != null)
            {
                return panel.BT_Buy.isEnabled;
            }
            else
            {
                return false;
            }
        }
        set
        {
            if(panel != null && panel.BT_Buy != null)
            {
                panel.BT_Buy.isEnabled = value;
            }
        }
    }

    private void SetEffect(int descountLevel)
    {
        // Level 1 hides the effect; levels 2 to 4 show it tinted with backgroundColer[level - 2],
        // so level 3 uses the second color, and only 1 to 4 are valid.
        if (descountLevel == 1)
        {
            panel.effect.SetActive(false);
            return;
        }
        panel.effect.SetActive(true);
        Renderer[] trails = panel.effect.GetComponentsInChildren<Renderer>();
        foreach (var renderer in trails)
        {
            // renderer.materials returns this renderer's own material instances, so the tint
            // changes only this slot's effect.
            var mtls = renderer.materials;
            foreach (var m in mtls)
            {
                m.SetColor("_TintColor", backgroundColer[descountLevel - 2]);
            }
        }
        ParticleSystem[] ps = panel.effect.GetComponentsInChildren<ParticleSystem>();
        foreach (var p in ps)
        {
            p.Play();
        }
    }

    public void RefreshCost()
    {
        panel.slotPrice.color = ItemBag.Instance.GetItemCount(costItemId) >= costValue ? Color.white : Color.red;
    }

    public void OnBuyClick()
    {
        // Affordability is checked again at tap time, since the bag may have changed after the
        // price color was last set.
        if (ItemBag.Instance.GetItemCount(costItemId) >= costValue)
        {
            if (onBuyButtonClick != null)
            {
                onBuyButtonClick(index);
            }
        }
        else
        {
            string content = ScriptLocalization.Get("exchange_magic_store_insufficient_tokens_description", true);
            string s = string.Empty;
            if (string.IsNullOrEmpty(s))
            {
                s = ScriptLocalization.Get("id_uppercase_insufficient_items", true);
            }
            // When the player is short, a confirmation box offers a go-to button that opens
            // MagicSelterDlg.
            string b = ScriptLocalization.Get("id_uppercase_go_to", true);
            string b2 = ScriptLocalization.Get("id_uppercase_cancel", true);
            UIManager.inst.ShowConfirmationBox(s, content, b, b2, ChooseConfirmationBox.ButtonState.BS_Always, OpenMagicSelter, null, null);
        }
    }

    public void OpenMagicSelter()
    {
        UIManager.inst.OpenDlg("MagicSelterDlg");
    }

    public override void Init(System.Object args)
    {
        // args must be a Data instance; anything else leaves data null.
        Data data = args as Data;
        Setup(data.itemInteranlId, data.inIndex, data.onBuyButtonClickEvent);
    }



    public override void FlyOut(System.Action action = null)
    {
        // After sliding out, runs the caller's action, detaches the slot from its parent and
        // destroys its object.
        MoveAnimation(() =>
        {
            if (action != null)
                action();
            // Detaching first removes the slot from its table at once, because Destroy only takes
            // effect at the end of the frame.
            transform.parent = null;
            Destroy(this.gameObject);
        });
    }

    public override void FlyIn(System.Action action = null)
    {
        MoveAnimation(action);
    }

    public void MoveAnimation(System.Action action = null)
    {
        // The bounds cover the slot's widgets relative to itself: a slot 200 wide at x 50 tweens
        // to x 250 over moveduration.
        Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(transform);
        Vector3 pos = transform.localPosition;
        pos.x += bounds.size.x;
        // iTween calls OnAnimationComplete by name with the action as its parameter, so that
        // method name must stay as it is.
        Hashtable args = iTween.Hash("position", pos, "time", moveduration, "easetype", iTween.EaseType.linear, "islocal", true, "oncomplete", "OnAnimationComplete", "oncompleteparams", action);
        iTween.MoveTo(gameObject, args);
    }

    void OnAnimationComplete(System.Action action = null)
    {
        if (action != null)
            action();
    }
}
