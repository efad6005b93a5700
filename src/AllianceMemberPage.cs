/*
 * Alliance member list page. ShowPage, when the page is hidden, clears old headers and requests
 * member info from the server. On reply it builds one header per title from Highlord down to
 * Commoner, with only Highlord expanded and Commoner using the candidate prefab. While active,
 * Update polls every five seconds: it gathers the channel ids of cached members and asks the push
 * service which ones are online. The callback only stores the result in m_Result; the next frame
 * passes it to every header and clears it, so header updates happen inside Update.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;

public interface IAllianceRankHeader
{
    void SetData(AllianceData allianceData, int title, bool expand, System.Action onHeaderClicked);
    void UpdateOnlineStatus(List<long> onlineStatus);
    GameObject gameObject { get; }
}

/// <summary>
/// Plain holder for one row's alliance, user and title.
/// </summary>
public class IMemberItemData
{
    public AllianceData allianceData = null;
    public UserData userData = null;
    public int title = 0;
}

public class AllianceMemberPage : MonoBehaviour
{
    public UIScrollView m_ScrollView;
    public UITable m_Table;
    public GameObject m_HeaderPrefab;
    public GameObject m_CandidatePrefab;

    List<IAllianceRankHeader> m_HeaderList = new List<IAllianceRankHeader>();
    List<long> m_ChannelList = new List<long>();
    List<long> m_Result = null;
    float m_OnlineUpdateTime = 0f;

    public void ShowPage()
    {
        // Calling ShowPage while the page is already visible does nothing, so no duplicate headers
        // or requests are created.
        if (gameObject.activeSelf)
        {
            return;
        }
        gameObject.SetActive(true);
        ClearData();

        Hashtable postData = new Hashtable();
        postData["alliance_id"] = PlayerData.inst.allianceId;
        var port = MessageHub.inst.GetPortByAction("Alliance:getAllianceMemberInfo");
        port.SendRequest(postData, delegate(bool a, object data) {

            // The reply's success flag is not read; headers are built from the local alliance
            // data, and any exception thrown while building is caught and ignored.
            try {
                InitializePage();
            } catch {
            }
        }, true);
    }

    public void HidePage()
    {
        gameObject.SetActive(false);
    }

    public void ShowRankView()
    {
        UIManager.inst.OpenPopup("Alliance/AllianceRankPrivilegePopup", null);
    }

    void InitializePage()
    {
        AllianceData member_list = PlayerData.inst.allianceData;
        AddRankHeader(member_list, AllianceTitle.Highlord, true);
        AddRankHeader(member_list, AllianceTitle.Duke, false);
        AddRankHeader(member_list, AllianceTitle.Baron, false);
        AddRankHeader(member_list, AllianceTitle.Knight, false);
        AddRankHeader(member_list, AllianceTitle.Vassal, false);
        AddRankHeader(member_list, AllianceTitle.Commoner, false);
        m_Table.Reposition();
        m_ScrollView.ResetPosition();
    }

    void AddRankHeader(AllianceData allianceData, int title, bool expand)
    {
        GameObject go = null;
        // Commoner gets the candidate prefab and every other title the standard header. Both
        // prefabs must carry a component implementing IAllianceRankHeader.
        if (title == AllianceTitle.Commoner)
        {
            go = Utils.DuplicateGOB(m_CandidatePrefab, m_Table.transform);
        }
        else
        {
            go = Utils.DuplicateGOB(m_HeaderPrefab, m_Table.transform);
        }
        go.SetActive(true);

        IAllianceRankHeader header = go.GetComponent(typeof(IAllianceRankHeader)) as IAllianceRankHeader;
        // OnHeaderClicked is passed so that expanding or collapsing a header re-lays out the
        // table.
        header.SetData(allianceData, title, expand, OnHeaderClicked);
        m_HeaderList.Add(header);
    }

    void OnHeaderClicked()
    {
        m_Table.Reposition();
    }

    void ClearData()
    {
        foreach(IAllianceRankHeader header in m_HeaderList)
        {
            // Destroy takes effect at the end of the frame. Unparenting first removes the old
            // headers from the table at once, so a Reposition in the same frame skips them.
            header.gameObject.transform.parent = null;
            Destroy (header.gameObject);
        }
        m_HeaderList.Clear();
    }

    void Update()
    {
        if (PlayerData.inst.allianceId <= 0)
        {
            return;
        }
        // The timer advances only while no result is waiting to be delivered.
        if (m_Result == null)
        {
            m_OnlineUpdateTime += Time.deltaTime;
            if (m_OnlineUpdateTime >= 5.0f)
            {
                m_OnlineUpdateTime = 0f;
                AllianceData ad = DBManager.inst.DB_Alliance.Get(PlayerData.inst.allianceId);                
                AllianceMembersContainer container = ad.members;
                
                m_ChannelList.Clear();
                using (var it = container.datas.GetEnumerator())
                {
                    while (it.MoveNext())
                    {
                        UserData ud = DBManager.inst.DB_User.Get(it.Current.Value.uid);
                        // Members with no cached UserData are left out of the query.
                        if(ud!=null)
                            m_ChannelList.Add(ud.channelId);
                    }
                }
                
                PushManager.inst.GetOnlineUsers(m_ChannelList, GetOnlineUsersCallback);
            }
            
        }else
        {
            // Delivers the stored result to every header, then clears it so the five-second timer
            // runs again.
            int count = m_HeaderList.Count;
            for (int i = 0; i < count; ++i)
            {
                m_HeaderList[i].UpdateOnlineStatus(m_Result);
            }
            m_Result = null;
        }
    }

    void GetOnlineUsersCallback(List<long> result)
    {
        m_Result = result;
    }

}
