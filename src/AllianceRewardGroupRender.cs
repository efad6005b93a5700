/*
 * Draws one rank band of alliance war rewards: a rank heading, alliance item icons, and an
 * individual section with fund, honor and item icons. FeedData stores the band and fills each
 * section in one pass, cloning templates into the two grids and keeping every clone in a list.
 * ClearData destroys those clones. FeedData only appends, so ClearData has to run before the
 * render is fed another band.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class AllianceRewardGroupRender : MonoBehaviour {
    private const string SINGLE_RANK = "alliance_warfare_rank_single_name";
    private const string MULTI_RANK = "alliance_warfare_rank_multiple_name";

    private const string ALLIANCE_REWARD = "id_alliance_rewards";
    private const string SINGLE_REWARD = "id_individual_rewards";
    
    public UILabel rank;
    public UILabel allianceRewardTitle;
    public UILabel individualRewardTitle;
    public UIGrid allianceGrid;
    public UIGrid individualGrid;
    public GameObject itemTemplate;
    public GameObject fundTemplate;
    public GameObject honorTemplate;

    private AllianceRewardGroupData data;
    private List<ItemIconRenderer> allianceItems = new List<ItemIconRenderer>();
    private List<ItemIconRenderer> individualItems = new List<ItemIconRenderer>();
    private List<AllianceFundRender> fundList = new List<AllianceFundRender>();
    private List<PersonalHonorRender> honorList = new List<PersonalHonorRender>();

    public AllianceRewardGroupData Data {
        get { return data; }
    }

    public void FeedData(AllianceRewardGroupData data) {
        this.data = data;
        // A null band is stored but draws nothing, and earlier content stays on screen.
        if (data == null)
        {
            return;
        }

        UpdateUI();
    }

    void UpdateUI() {
        // Placeholder text; UpdateRank replaces it right after.
        rank.text = "Rank";
        allianceRewardTitle.text = Utils.XLAT(ALLIANCE_REWARD);
        individualRewardTitle.text = Utils.XLAT(SINGLE_REWARD);

        UpdateRank();
        UpdateAllianceRewards();
        UpdateIndividualRewards();
    }

    void UpdateRank() {
        Dictionary<string, string> paras = new Dictionary<string, string>();
        // Equal bounds use the single-rank string with one parameter. For example, 1..1 passes
        // "0"="1", while 4..10 passes "0"="4" and "1"="10" to the range string.
        if (data.rankMin == data.rankMax)
        {
            paras.Add("0",data.rankMin.ToString());

            rank.text = ScriptLocalization.GetWithPara(SINGLE_RANK, paras,true);
        }
        else {
            paras.Add("0", data.rankMin.ToString());
            paras.Add("1", data.rankMax.ToString());
            rank.text = ScriptLocalization.GetWithPara(MULTI_RANK, paras, true);
        }
    }

    void UpdateAllianceRewards() {
        if (null != data.allianceRewards)
        {
            // One icon per item entry, showing the item's internalId with the dictionary value as
            // its count.
            foreach (var item in data.allianceRewards)
            {
                GameObject go = GameObject.Instantiate(itemTemplate);
                go.transform.parent = allianceGrid.transform;
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;
                go.SetActive(true);

                ItemIconRenderer render = go.GetComponent<ItemIconRenderer>();
                render.SetData(item.Key.internalId, string.Empty, false, item.Value);
                allianceItems.Add(render);
            }
            // Reposition lays the grid out right away, unlike setting repositionNow.
            allianceGrid.Reposition();
        }      
    }

    void UpdateIndividualRewards() {
        // The fund and honor rows are added only when individualRewards is not null, and they are
        // added before the item icons.
        if (null != data.individualRewards)
        {
            GameObject go = NGUITools.AddChild(individualGrid.gameObject, fundTemplate);
            NGUITools.SetActive(go, true);
            AllianceFundRender fundRender = go.GetComponent<AllianceFundRender>();
            fundRender.FeedData(data.fund);
            fundList.Add(fundRender);

            GameObject go2 = NGUITools.AddChild(individualGrid.gameObject, honorTemplate);
            NGUITools.SetActive(go2, true);
            PersonalHonorRender honorRender = go2.GetComponent<PersonalHonorRender>();
            honorRender.FeedData(data.honor);
            honorList.Add(honorRender);

            foreach (var item in data.individualRewards)
            {
                GameObject go3 = GameObject.Instantiate(itemTemplate);
                go3.transform.parent = individualGrid.transform;
                go3.transform.localPosition = Vector3.zero;
                go3.transform.localScale = Vector3.one;
                go3.SetActive(true);

                ItemIconRenderer render3 = go3.GetComponent<ItemIconRenderer>();
                render3.SetData(item.Key.internalId, string.Empty, false, item.Value);
                individualItems.Add(render3);
            }
            individualGrid.Reposition();
        }
    }

    public void ClearData() {
        for (int i = 0; i < allianceItems.Count; i++)
        {
            // Each clone is detached and hidden before Destroy because Unity destroys at the end
            // of the frame; this keeps it out of the next grid layout.
            allianceItems[i].transform.parent = null;
            allianceItems[i].gameObject.SetActive(false);
            GameObject.Destroy(allianceItems[i].gameObject);
        }
        allianceItems.Clear();

        for (int i = 0; i < individualItems.Count; i++)
        {
            individualItems[i].transform.parent = null;
            individualItems[i].gameObject.SetActive(false);
            GameObject.Destroy(individualItems[i].gameObject);
        }
        individualItems.Clear();

        for (int i = 0; i < fundList.Count; i++)
        {
            fundList[i].transform.parent = null;
            fundList[i].gameObject.SetActive(false);
            GameObject.Destroy(fundList[i].gameObject);
        }
        fundList.Clear();

        for (int i = 0; i < honorList.Count; i++)
        {
            honorList[i].transform.parent = null;
            honorList[i].gameObject.SetActive(false);
            GameObject.Destroy(honorList[i].gameObject);
        }
        honorList.Clear();
    }


}
