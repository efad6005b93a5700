/*
 * Lists the alliance's honor-store stock and the player's honor. Show destroys the old rows,
 * clears the cached store table, subscribes to user and store events and requests the stock from
 * the server. The reply builds rows from DB_AllianceStore rather than from the reply payload.
 * After that, store create, change and remove events add, redraw or delete rows keyed by
 * AllianceStoreDataKey, keeping the empty tip in step. Hide destroys the rows and unsubscribes, so
 * Show and Hide must alternate or each event runs its handler twice.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;

public class AllianceStoreHonorPanel : MonoBehaviour
{
    public UILabel m_Honor;
    public UIScrollView m_ScrollView;
    public UIGrid m_Grid;
    public GameObject m_ItemPrefab;
    public UITexture m_HonorIcon;
    public GameObject m_EmptyTip;

    private Dictionary<AllianceStoreDataKey, AllianceStoreHonorItem> m_ItemDict = new Dictionary<AllianceStoreDataKey, AllianceStoreHonorItem>();

    public void Show()
    {
        gameObject.SetActive(true);
        // Old rows are removed at once so no stale stock shows while the request is pending.
        ClearData();
        UpdateHonor();
        BuilderFactory.Instance.HandyBuild(m_HonorIcon, "Texture/Alliance/alliance_honor", null);
        DBManager.inst.DB_User.onDataChanged += OnUserDataChanged;
        DBManager.inst.DB_AllianceStore.onDataCreate += OnAllianceStoreCreate;
        DBManager.inst.DB_AllianceStore.onDataChanged += OnAllianceStoreChanged;
        DBManager.inst.DB_AllianceStore.onDataRemove += OnAllianceStoreRemove;

        // The cached store table is cleared after the handlers are subscribed, so entries kept
        // from an earlier visit are not listed.
        DBManager.inst.DB_AllianceStore.Clear();

        // The request sends no post data; OnGetStoreItems handles the reply.
        MessageHub.inst.GetPortByAction("AllianceStore:getAllianceStoreItems").SendRequest(null, OnGetStoreItems, true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        ClearData();
        DBManager.inst.DB_User.onDataChanged -= OnUserDataChanged;
        DBManager.inst.DB_AllianceStore.onDataCreate -= OnAllianceStoreCreate;
        DBManager.inst.DB_AllianceStore.onDataChanged -= OnAllianceStoreChanged;
        DBManager.inst.DB_AllianceStore.onDataRemove -= OnAllianceStoreRemove;
    }

    public void OnShowRecord()
    {
        Hashtable postData = new Hashtable();
        postData["type"] = 0;

        MessageHub.inst.GetPortByAction("allianceStore:getStoreHistory").SendRequest(postData, (bool ret, object data) =>
        {
            if (ret)
            {
                AllianceStoreHistoryPopup.Parameter parameter = new AllianceStoreHistoryPopup.Parameter();
                parameter.payload = data;
                parameter.type = AllianceStoreType.Honor;
                UIManager.inst.OpenPopup("Alliance/AllianceStoreRecordPopup", parameter);
            }
        }, true);
    }

    private void OnGetStoreItems(bool ret, object data)
    {
        // On a failed request no rows are built and the empty tip keeps its previous state.
        if (ret)
        {
            ArrayList sourceArray = data as ArrayList;
            UpdateData(sourceArray);
        }

    }

    private void UpdateData(ArrayList payload)
    {
        ClearData();
        List<DB.AllianceStoreData> allianceStoreDataList = DB.DBManager.inst.DB_AllianceStore.GetMyAllianceStoreDataList();
        for (int i = 0; i < allianceStoreDataList.Count; i++)
        {
            DB.AllianceStoreData allianceStoreData = allianceStoreDataList[i];
            // Entries with a null or empty type, or the type "default", are listed; any other type
            // is skipped.
            if (!string.IsNullOrEmpty(allianceStoreData.dataKey.type))
            {
                if (allianceStoreData.dataKey.type != "default")
                {
                    continue;
                }
            }
            AllianceStoreHonorItem itemRenderer = CreateItemRenderer(allianceStoreData);
            // Dictionary.Add throws if two store entries share a key.
            m_ItemDict.Add(allianceStoreData.dataKey, itemRenderer);
        }
        m_Grid.Reposition();
        // The empty tip shows only when no row was created.
        m_EmptyTip.SetActive(m_ItemDict.Count == 0);
        m_ScrollView.ResetPosition();
    }

    private void ClearData()
    {
        Dictionary<AllianceStoreDataKey, AllianceStoreHonorItem>.Enumerator enumerator = m_ItemDict.GetEnumerator();
        while (enumerator.MoveNext())
        {
            AllianceStoreHonorItem child = enumerator.Current.Value;
            child.transform.parent = null;
            GameObject.Destroy(child.gameObject);
        }
        m_ItemDict.Clear();
    }

    private AllianceStoreHonorItem CreateItemRenderer(DB.AllianceStoreData allianceStoreData)
    {
        GameObject go = GameObject.Instantiate(m_ItemPrefab);
        go.SetActive(true);
        go.transform.parent = m_Grid.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;
        AllianceStoreHonorItem child = go.GetComponent<AllianceStoreHonorItem>();
        child.SetData(allianceStoreData);
        return child;
    }

    private void OnUserDataChanged(long uid)
    {
        // Only changes to the current player update the honor label.
        if (uid == PlayerData.inst.uid)
        {
            UpdateHonor();
        }
    }

    private void OnAllianceStoreCreate(AllianceStoreDataKey dataKey)
    {
        // Unlike UpdateData, a created entry gets a row whatever its type.
        DB.AllianceStoreData newAllianceStoreData = DB.DBManager.inst.DB_AllianceStore.Get(dataKey);
        AllianceStoreHonorItem itemRenderer = CreateItemRenderer(newAllianceStoreData);
        m_ItemDict.Add(newAllianceStoreData.dataKey, itemRenderer);
        m_Grid.Reposition();
        m_EmptyTip.SetActive(m_ItemDict.Count == 0);
    }

    private void OnAllianceStoreChanged(AllianceStoreDataKey dataKey)
    {
        // The changed key is ignored and every row is redrawn with its current quantity and price
        // colour.
        Dictionary<AllianceStoreDataKey, AllianceStoreHonorItem>.Enumerator enumerator = m_ItemDict.GetEnumerator();
        while (enumerator.MoveNext())
        {
            AllianceStoreHonorItem child = enumerator.Current.Value;
            child.UpdateUI();
        }
    }

    private void OnAllianceStoreRemove(AllianceStoreDataKey dataKey)
    {
        AllianceStoreHonorItem itemRenderer = null;
        // Keys without a row, such as filtered-out types, are ignored.
        m_ItemDict.TryGetValue(dataKey, out itemRenderer);
        if (itemRenderer != null)
        {
            // The row is detached before the deferred Destroy, so the Reposition below no longer
            // counts it.
            itemRenderer.transform.parent = null;
            GameObject.Destroy(itemRenderer.gameObject);
            m_ItemDict.Remove(dataKey);
            m_Grid.Reposition();
            m_EmptyTip.SetActive(m_ItemDict.Count == 0);
        }
    }

    private void UpdateHonor()
    {
        m_Honor.text = Utils.FormatThousands(PlayerData.inst.userData.currency.honor.ToString());
    }
}
