/*
 * Loads the player's alliance activity feed from the server and shows it as a table of rows, with
 * an announcement row built from the player's own alliance data added before the feed entries.
 * Created rows are tracked in m_ItemList so ClearData can destroy them on every Show and Hide. The
 * panel is activated only when the request succeeds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AllianceNewsfeed : MonoBehaviour {
    /// <summary>
    /// Selects which prefab AddItem instantiates.
    /// </summary>
    private enum MsgType{
        Announcement, 
        Newsfeed,
    }
    public UIScrollView m_ScrollView;
    public UITable m_Table;
    public GameObject m_AnnoucePrefab;
    public GameObject m_NewsfeedPrefab;

    private List<AllianceFeedComponent> m_ItemList = new List<AllianceFeedComponent>();

    /// <summary>
    /// Clears old rows first so repeated calls do not stack duplicate entries.
    /// </summary>
    public void Show()
    {
        ClearData();
        Hashtable postData = new Hashtable();

        postData.Add("uid", PlayerData.inst.uid);

        MessageHub.inst.GetPortByAction("Alliance:loadAllianceDynamic").SendRequest(postData, (bool success, object orgData) =>
        {
            if (success)
            {
                gameObject.SetActive(true);

                DB.AllianceData allianceData = PlayerData.inst.allianceData;

                if (allianceData != null)
                {
                    // The announcement is wrapped in the same type, data and time shape used by
                    // feed entries, with the current server timestamp as its time, so the same
                    // feed component can read it.
                    Hashtable item = new Hashtable();
                    item.Add("type", "announcement");
                    
                    ArrayList announcementList = new ArrayList();
                    announcementList.Add(allianceData.announcement);
                    item.Add("data", announcementList);

                    item.Add("time", NetServerTime.inst.ServerTimestamp.ToString());
                    AddItem(MsgType.Announcement, item);
                }


                // A response that is not an ArrayList becomes null and adds no feed rows, leaving
                // only the announcement.
                UpdateList(orgData as ArrayList);

                m_Table.Reposition();
                m_ScrollView.ResetPosition();
            }
        } , true);
    }

    /// <summary>
    /// Each row is detached and deactivated before Destroy, so it leaves the table layout
    /// immediately even though destruction waits until the end of the frame.
    /// </summary>
    void ClearData()
    {
        foreach (var item in m_ItemList)
        {
            item.transform.parent = null;
            item.gameObject.SetActive(false);
            GameObject.Destroy(item.gameObject);
        }
        m_ItemList.Clear();
    }

    void UpdateList(ArrayList data)
    {
        if (data == null)
        {
            return;
        }

        for (int i = 0; i < data.Count; i++)
        {
            // Entries that are not Hashtables are passed on as null.
            AddItem(MsgType.Newsfeed, data[i] as Hashtable);
        }
    }

    /// <summary>
    /// A type with no matching prefab leaves item null, so nothing is created or tracked; after
    /// parenting, the local transform is reset so the row starts at the table origin with unit
    /// scale.
    /// </summary>
    void AddItem(MsgType type, Hashtable data)
    {
        GameObject item = null;
        if (type == MsgType.Announcement)
        {
            item = GameObject.Instantiate(m_AnnoucePrefab);
        }
        else if (type == MsgType.Newsfeed)
        {
            item = GameObject.Instantiate(m_NewsfeedPrefab);
        }


        if (item)
        {
            item.SetActive(true);
            item.transform.parent = m_Table.transform;
            item.transform.localPosition = Vector3.zero;
            item.transform.localRotation = Quaternion.identity;
            item.transform.localScale = Vector3.one;

            AllianceFeedComponent feedComponent = item.GetComponent<AllianceFeedComponent>();
            feedComponent.FeedData<AllianceFeedComponentData>(data);
            m_ItemList.Add(feedComponent);
        }
    }

    /// <summary>
    /// Deactivates the panel and destroys its rows, so the next Show starts empty.
    /// </summary>
    public void Hide()
    {
        gameObject.SetActive(false);
        ClearData();
    }
}
