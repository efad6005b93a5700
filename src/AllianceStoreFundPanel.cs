/*
 * Lists every alliance-fund store entry from the shop configuration, with the alliance fund total
 * and a purchase-history popup. Show builds one AllianceStoreFundItem per config entry, keyed by
 * the entry's internal id, and subscribes to alliance and alliance-store change events. Hide
 * destroys the rows and unsubscribes. Either event makes every row redraw, because affordability
 * and locks depend on the alliance's fund and level. Rows are ordered by required alliance level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UI;

public class AllianceStoreFundPanel : MonoBehaviour
{
    public UILabel m_Fund;
    public UIScrollView m_ScrollView;
    public UIGrid m_Grid;
    public GameObject m_ItemPrefab;
    public UITexture m_FundIcon;

    private Dictionary<long, AllianceStoreFundItem> m_ItemDict = new Dictionary<long, AllianceStoreFundItem>();

    public void Show()
    {
        gameObject.SetActive(true);
        UpdateData();
        UpdateFund();
        BuilderFactory.Instance.HandyBuild(m_FundIcon, "Texture/Alliance/alliance_fund", null);
        // Each Show adds one registration of each handler and each Hide removes one, so calls must
        // alternate to avoid running the handlers twice per event.
        DB.DBManager.inst.DB_Alliance.onDataChanged += OnAllianceDataChanged;
        DB.DBManager.inst.DB_AllianceStore.onDataChanged += OnAllianceStoreChanged;
    }

    private void OnAllianceStoreChanged(DB.AllianceStoreDataKey dataKey)
    {
        // The changed key is ignored and all rows are redrawn.
        Dictionary<long, AllianceStoreFundItem>.Enumerator enumerator = m_ItemDict.GetEnumerator();
        while (enumerator.MoveNext())
        {
            AllianceStoreFundItem child = enumerator.Current.Value;
            child.UpdateUI();
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        ClearData();
        DB.DBManager.inst.DB_Alliance.onDataChanged -= OnAllianceDataChanged;
        DB.DBManager.inst.DB_AllianceStore.onDataChanged -= OnAllianceStoreChanged;
    }

    public void OnShowRecord()
    {
        Hashtable postData = new Hashtable();
        // Type 1 requests fund purchase history; the honor panel sends 0 for the same action.
        postData["type"] = 1;

        MessageHub.inst.GetPortByAction("allianceStore:getStoreHistory").SendRequest(postData, (bool ret, object data) =>
        {
            // On a failed request nothing is shown.
            if (ret)
            {
                AllianceStoreHistoryPopup.Parameter parameter = new AllianceStoreHistoryPopup.Parameter();
                parameter.payload = data;
                parameter.type = AllianceStoreType.Fund;
                UIManager.inst.OpenPopup("Alliance/AllianceStoreRecordPopup", parameter);
            }
        }, true);
    }

    private void UpdateData()
    {
        // Existing rows are destroyed first so repeated calls do not stack duplicates.
        // Dictionary.Add throws if two config entries share an internalId.
        ClearData();
        int count = ConfigManager.inst.DB_AllianceShop.GetAllianceShopInfoCount();
        for (int i = 0; i < count; i++)
        {
            AllianceShopInfo shopInfo = ConfigManager.inst.DB_AllianceShop.GetAllianceShopInfoByIndex(i);
            GameObject go = GameObject.Instantiate(m_ItemPrefab);
            go.SetActive(true);
            go.transform.parent = m_Grid.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            AllianceStoreFundItem child = go.GetComponent<AllianceStoreFundItem>();
            child.SetData(shopInfo);
            m_ItemDict.Add(shopInfo.internalId, child);
        }
        // The custom sort orders rows by ascending required alliance level; levels 3, 1, 2 lay out
        // as 1, 2, 3.
        m_Grid.sorting = UIGrid.Sorting.Custom;
        m_Grid.onCustomSort = Compare;
        m_Grid.Reposition();
        // The scroll view is reset after the grid is repositioned, so it uses the new content
        // bounds.
        m_ScrollView.ResetPosition();
    }

    private static int Compare(Transform x, Transform y)
    {
        AllianceStoreFundItem itemX = x.GetComponent<AllianceStoreFundItem>();
        AllianceStoreFundItem itemY = y.GetComponent<AllianceStoreFundItem>();
        // Returns the level difference: levels 2 and 5 give -3, so x is placed first.
        return itemX.ShopInfo.AllianceLevel - itemY.ShopInfo.AllianceLevel;
    }

    private void ClearData()
    {
        Dictionary<long, AllianceStoreFundItem>.Enumerator enumerator = m_ItemDict.GetEnumerator();
        while (enumerator.MoveNext())
        {
            AllianceStoreFundItem child = enumerator.Current.Value;
            // The row is detached before Destroy, which Unity defers to the end of the frame, so a
            // Reposition in the same frame no longer lays it out.
            child.transform.parent = null;
            GameObject.Destroy(child.gameObject);
        }
        m_ItemDict.Clear();
    }

    private void OnAllianceDataChanged(long allianceId)
    {
        // Changes to other alliances are ignored, as is the case where the player has no alliance
        // data.
        if (allianceId == PlayerData.inst.allianceId && PlayerData.inst.allianceData != null)
        {
            UpdateFund();
            Dictionary<long, AllianceStoreFundItem>.Enumerator enumerator = m_ItemDict.GetEnumerator();
            while (enumerator.MoveNext())
            {
                AllianceStoreFundItem child = enumerator.Current.Value;
                child.UpdateUI();
            }
        }
    }

    private void UpdateFund()
    {
        // Without alliance data the fund label keeps its previous text.
        if (PlayerData.inst != null && PlayerData.inst.allianceData != null)
        {
            m_Fund.text = Utils.FormatThousands(PlayerData.inst.allianceData.allianceFund.ToString());
        }
    }
}
