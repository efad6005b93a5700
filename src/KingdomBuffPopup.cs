/*
 * Popup that lists buffs in rows, one per category. The kingdom and individual rows are always
 * shown, the alliance row only while the player's alliance id is above 0, and the heal-troop row
 * only while HealTroopBuffId is above 0. Every refresh releases all rows and builds them again. A
 * refresh happens on show, when the payload raises an update, when the dragon table changes, or
 * when a row reports that its buff has finished. Rows come from one pool, which is re-initialized
 * with the matching prefab before each row is taken.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;

public class KingdomBuffPopup : Popup {
    public UIScrollView scrollView;
    public UITable table;
    public GameObject itemKingdomBuffPrefab;
    public GameObject itemAllianceBuffPrefab;
    public GameObject itemIndividualBuffPrefab;
    public GameObject itemHealTroopBuffPrefab;
    public GameObject itemRoot;

    /// <summary>
    /// Keys 0 to 3 are fixed, one per category, and Dictionary.Add throws on a key that is already
    /// present, so ClearData must run before rows are built again.
    /// </summary>
    private Dictionary<int, KingdomBuffItemRenderer> _itemDict = new Dictionary<int, KingdomBuffItemRenderer>();
    private GameObjectPool _itemPool = new GameObjectPool();

    /// <summary>
    /// Handlers are attached before the first build, so an update raised during display triggers a
    /// rebuild.
    /// </summary>
    public override void OnShow(UIControler.UIParameter orgParam) {
        base.OnShow(orgParam);
        AddEventHandler();
        UpdateUI();

    }

    /// <summary>
    /// Unsubscribes first, so no rebuild can start while the rows are being released.
    /// </summary>
    public override void OnHide(UIControler.UIParameter orgParam) {
        base.OnHide(orgParam);
        RemoveEventHandler();
        ClearData();

    }

    public void OnCloseBtnPressed() {
        UIManager.inst.ClosePopup(ID);
    }

    private void UpdateUI() {
        ShowKingdomBuffContent();
    }

    private void ShowKingdomBuffContent() {
        ClearData();
        KingdomBuffPayload.KingdomBuffData kingdomBuffData = KingdomBuffPayload.Instance.KingdomBuffDataList.Find(
            (x) => { return x.buffType == KingdomBuffPayload.KingdomBuffType.KINGDOM; });
        KingdomBuffItemRenderer itemRenderer = CreateItemRenderer(KingdomBuffPayload.KingdomBuffType.KINGDOM);
        _itemDict.Add(0, itemRenderer);
        if (PlayerData.inst.allianceId > 0) {
            itemRenderer = CreateItemRenderer(KingdomBuffPayload.KingdomBuffType.ALLIANCE);
            _itemDict.Add(1, itemRenderer);
        }
        itemRenderer = CreateItemRenderer(KingdomBuffPayload.KingdomBuffType.INDIVIDUAL);
        _itemDict.Add(2, itemRenderer);

        if (KingdomBuffPayload.Instance.HealTroopBuffId > 0) {
            itemRenderer = CreateItemRenderer(KingdomBuffPayload.KingdomBuffType.HEAL_TROOP);
            _itemDict.Add(3, itemRenderer);
        }

        Reposition();
    }

    private void OnKingdomBuffDataUpdated() {
        UpdateUI();
    }

    private void OnDragonDataChanged(long dragonID) {
        UpdateUI();
    }

    private void AddEventHandler() {
        KingdomBuffPayload.Instance.onKingdomBuffDataUpdated += OnKingdomBuffDataUpdated;
        DB.DBManager.inst.DB_Dragon.onDataChanged += OnDragonDataChanged;
    }

    private void RemoveEventHandler() {
        KingdomBuffPayload.Instance.onKingdomBuffDataUpdated -= OnKingdomBuffDataUpdated;
        DB.DBManager.inst.DB_Dragon.onDataChanged -= OnDragonDataChanged;
    }

    /// <summary>
    /// Each row's ClearData detaches its per-second timer, and its finished handler is removed
    /// before the object goes back to the pool. The pool is then cleared as well.
    /// </summary>
    private void ClearData() {
        foreach (KeyValuePair<int, KingdomBuffItemRenderer> itemPair in _itemDict) {
            itemPair.Value.ClearData();
            itemPair.Value.onKingdomBuffFinished -= OnKingdomBuffFinished;
            GameObject go = itemPair.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }

        _itemDict.Clear();
        _itemPool.Clear();

    }

    /// <summary>
    /// Skipped when no table is assigned; otherwise the table is laid out, the scroll view is moved
    /// back to its start, and its object is toggled off and on.
    /// </summary>
    private void Reposition() {
        if (table == null) {
            return;
        }

        table.repositionNow = true;
        table.Reposition();


        scrollView.ResetPosition();
        scrollView.gameObject.SetActive(false);
        scrollView.gameObject.SetActive(true);
    }

    /// <summary>
    /// The pool is pointed at the prefab for this buff type before each row is taken; an unknown
    /// type keeps whichever prefab was set last. The row gets only the type, and its finished event
    /// is hooked here and unhooked in ClearData.
    /// </summary>
    private KingdomBuffItemRenderer CreateItemRenderer(KingdomBuffPayload.KingdomBuffType buffType) {
        switch (buffType) {
            case KingdomBuffPayload.KingdomBuffType.KINGDOM:
                _itemPool.Initialize(itemKingdomBuffPrefab, itemRoot);
                break;
            case KingdomBuffPayload.KingdomBuffType.ALLIANCE:
                _itemPool.Initialize(itemAllianceBuffPrefab, itemRoot);
                break;
            case KingdomBuffPayload.KingdomBuffType.INDIVIDUAL:
                _itemPool.Initialize(itemIndividualBuffPrefab, itemRoot);
                break;
            case KingdomBuffPayload.KingdomBuffType.HEAL_TROOP:
                _itemPool.Initialize(itemHealTroopBuffPrefab, itemRoot);
                break;
            default:
                break;
        }

        GameObject itemGo = _itemPool.AddChild(table.gameObject);
        itemGo.SetActive(true);
        KingdomBuffItemRenderer itemRenderer = itemGo.GetComponent<KingdomBuffItemRenderer>();
        itemRenderer.SetData(buffType);
        itemRenderer.onKingdomBuffFinished += OnKingdomBuffFinished;
        return itemRenderer;
    }

    /// <summary>
    /// Any finished buff rebuilds every row.
    /// </summary>
    private void OnKingdomBuffFinished() {
        UpdateUI();
    }
}
