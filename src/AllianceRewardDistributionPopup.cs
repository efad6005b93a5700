/*
 * Shows an alliance's war rewards: members and their contribution scores on the left, the alliance
 * gifts on the right, and lets the alliance creator give one gift to one member. OnOpen fetches
 * reward data from one of two endpoints, picked from the parameter, and then fetches member info;
 * the member rows and reward rows are built only after both requests succeed. Decode stores the
 * reward data that every eligibility check (assigned, contributed, left) reads. The creator picks
 * a member and an unassigned gift and presses the button, which sends an assignment request. On
 * success the reward entry is updated locally, all rows are destroyed and both sides are rebuilt.
 */
using UnityEngine;
using UI;
using DB;
using System.Collections.Generic;
using System.Collections;
using I2.Loc;
using System;

public class AllianceRewardDistributionPopup : Popup
{
    /// <summary>
    /// Open parameter. When isWarRuning is false and roundData is set, both the reward fetch and
    /// the assignment go to the phase endpoints keyed by roundData.Key; otherwise they go to the AC
    /// endpoints.
    /// </summary>
    public class Parameter : Popup.PopupParameter
    {
        public RoundData roundData;
        public bool isWarRuning;
    }

    private const string POPUP_TITLE = "alliance_warfare_assign_rewards_button"; 
    private const string MEMBER_TITLE = "alliance_warfare_rank";
    private const string PLAYER_NAME = "alliance_warfare_lord_name";
    private const string MEMBER_SCORE = "alliance_warfare_contributions";
    private const string ONE_GIFT_NOTICE = "alliance_warfare_one_gift_notice";
    private const string ASSIGNED = "toast_alliance_warfare_lord_assigned";
    private const string ZERO_SCORE = "alliance_warfare_zero_score_notice";
    private const string NOT_IN_ALLIANCE = "alliance_warfare_not_in_alliance_notice";
    private const string NOT_ALL_SELECTED = "toast_alliance_warfare_gift_target_choosen";
    private const string NO_ALLIANCE_REWARD = "help_alliance_warfare_no_alliance_reward_hint";
    private const string ALLIANCE_REWARD = "id_alliance_rewards";
    private const string REWARD_NOT_READY = "alliance_warfare_alliance_reward_not_ready";
    private const string REWARD_DISTRIBUTE_AFTER_WAR = "alliance_warfare_not_close_no_reward";
    private const string PERSONAL_SCORE_HINT = "alliance_war_personal _score_hint"; 

    public UILabel popupTitle;
    public UILabel memberTitle;
    public UILabel memberName;
    public UILabel memberScore;
    public UILabel condition;
    public UILabel distributeLabel;
    public UIGrid leftGrid;
    public UIGrid rightGrid;
    public GameObject memberTemplate;//1.左栏    
    public GameObject rewardTemplate;//2.右栏    
    public UIButton distributeBtn;
    public UILabel noAllianceReward;
    public UILabel personalScoreHint;

    /// <summary>
    /// Set by Decode when the response carries a null "ret". The right side then shows a notice
    /// instead of gifts, and the flag is passed to every member row.
    /// </summary>
    private bool rewardNotReady = false;
    /// <summary>
    /// Last decoded reward data: reward_list (gift entries, where uid 0 means unassigned),
    /// member_scores keyed by uid text, leave_users and rank.
    /// </summary>
    private AllianceRewardData rewardData;
    private AllianceMemberItemRender currentSelectedMember;
    private AllianceRewardItemRender currentSelectedReward;
    /// <summary>
    /// Gift whose assignment request is in flight; UpdateRewardData uses it to find the matching
    /// reward_list entry once the server confirms.
    /// </summary>
    private AllianceRewardItemRender distributedReward;
    private Parameter _parameter;
   
    /// <summary>
    /// leaderView lists distributable members before the rest; memberView holds the same items
    /// re-sorted into a single ranking by score, title and uid.
    /// </summary>
    List<AllianceMemberItemData> leaderView = new List<AllianceMemberItemData>();
    List<AllianceMemberItemData> canBeDistributed = new List<AllianceMemberItemData>();
    List<AllianceMemberItemData> canNotBeDistributed = new List<AllianceMemberItemData>();
    List<AllianceMemberItemData> memberView = new List<AllianceMemberItemData>();
    List<AllianceMemberItemRender> memberRenderList = new List<AllianceMemberItemRender>();
    List<AllianceRewardItemRender> rewardRenderList = new List<AllianceRewardItemRender>();
    List<AllianceRewardItemData> rewardDataList = new List<AllianceRewardItemData>();

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        _parameter = orgParam as Parameter;
        // Same endpoint choice as OnDistributeBtnClicked, so a phase's rewards are read and
        // assigned through the same service.
        if (!_parameter.isWarRuning && _parameter.roundData != null)
        {
            RequestPeakednessBattleAward(RequestAllianceAwardCallback, true);
        }
        else
        {
            RequestAllianceAward(RequestAllianceAwardCallback, true);
        }
        // Static labels are set at once, while the rows appear only after the chained requests
        // finish.
        UpdateUI();
    }

	void UpdateUI(){

		UpdateStaticElements ();	
	}

    /// <summary>
    /// True when any reward_list entry already carries this uid, meaning the member holds a gift;
    /// false while no data is loaded.
    /// </summary>
    bool HasBeenDistributed(long uid ) {
        bool ret = false;
        if (rewardData != null && rewardData.reward_list != null) {
            for (int i = 0; i < rewardData.reward_list.Count; i++) {
                if (uid == rewardData.reward_list[i].uid) {
                    ret = true;
                    break;
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// A member counts as contributed only when a member_scores key parses to this uid and its
    /// value, converted by DatabaseTools.UpdateData, is above zero. A missing entry or a score of 0
    /// means no contribution.
    /// </summary>
    bool HasContributed(long uid) {
        bool ret = false;
        if (rewardData != null && rewardData.member_scores != null) {
            foreach (KeyValuePair<string, string> kvp in rewardData.member_scores) {
                long keyL = 0;
                string key = kvp.Key;
                long.TryParse(key,out keyL);
               
                if (uid == keyL) {
                    string value = kvp.Value;
                    long valueL = 0;
                    DatabaseTools.UpdateData(value, ref valueL);
                    if (valueL > 0) {
                        ret = true;
                        break;     
                    }
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Compares the uid's decimal text with the strings in leave_users.
    /// </summary>
    bool HasLeftAlliance(long uid) {
        bool ret = false;
        string uidString = uid.ToString();
        if (rewardData != null && rewardData.leave_users != null) {
            for (int i = 0; i < rewardData.leave_users.Count; i++) {
                if (uidString == rewardData.leave_users[i]) {
                    ret = true;
                    break;
                }
            }
        }
        
        return ret;
    }

    /// <summary>
    /// Eligible only if the member holds no gift, has a positive score and is not in leave_users.
    /// For example, a member with score 250 who already holds a gift is not eligible.
    /// </summary>
    bool CanbeDistributed(long uid) {
        if (HasBeenDistributed(uid) || !HasContributed(uid) || HasLeftAlliance(uid))
        {
            return false;
        }
        else {
            return true;
        }
		
    }

    /// <summary>
    /// Score shown in the row; a missing key or an unparsable value gives 0.
    /// </summary>
    long GetScore(long uid) {
        long result = 0;
        string uidString = uid.ToString();
        if (rewardData != null && rewardData.member_scores != null && rewardData.member_scores.ContainsKey(uidString))
        {
           long.TryParse(rewardData.member_scores[uidString], out result);            
        }
        return result;
    }

    /// <summary>
    /// Being the alliance creator is what counts here; it gates selection, the button and the popup
    /// title.
    /// </summary>
    bool IsAllianceLeader() {
        return PlayerData.inst.allianceData.creatorId == PlayerData.inst.uid;
    }

    /// <summary>
    /// True when no reward_list entry has uid 0. With no data loaded it also returns true, so the
    /// creator then sees the plain ranking.
    /// </summary>
    bool AreAllRewardsDistributed() {
        bool ret = true;
        if (rewardData != null && rewardData.reward_list != null) {
            for (int i = 0; i < rewardData.reward_list.Count; i++) {
                if (rewardData.reward_list[i].uid == 0) {
                    ret = false;
                    break;
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Sets the fixed labels. The title differs for the creator and is set again by ShowRewardView
    /// once gifts load.
    /// </summary>
    void UpdateStaticElements() {
        memberTitle.text = Utils.XLAT(MEMBER_TITLE);
        memberName.text = Utils.XLAT(PLAYER_NAME);
        memberScore.text = Utils.XLAT(MEMBER_SCORE);
        condition.text = Utils.XLAT(ONE_GIFT_NOTICE);
        distributeLabel.text = Utils.XLAT(POPUP_TITLE);
        personalScoreHint.text = Utils.XLAT(PERSONAL_SCORE_HINT);

        if (IsAllianceLeader())
        {
            popupTitle.text = Utils.XLAT(POPUP_TITLE);
        }
        else {
            popupTitle.text = Utils.XLAT(ALLIANCE_REWARD);
        }        
    }

    //2015.2.2.左边联盟成员数据
    void UpdateAllianceMembers()
	{	
        // Only the data lists are emptied here, so a rebuild does not repeat members; existing row
        // objects are destroyed separately by ClearData.
        ClearMemeberLists();
        foreach (AllianceMemberData data in PlayerData.inst.allianceData.members.datas.Values)
        {
            // Stays empty when the user record is not in the local DB.
            string userName = string.Empty;
			
			DB.UserData user = DBManager.inst.DB_User.Get(data.uid);
			if(user != null)
            {
                userName = user.userName;
            }

            AllianceMemberItemData itemData = new AllianceMemberItemData();
            itemData.uid = data.uid;
			itemData.title = data.title;
            itemData.name = userName;
            itemData.score = GetScore(data.uid);

            if (CanbeDistributed(data.uid))
            {
                canBeDistributed.Add(itemData);
            }
            else {
                // Only one reason flag is set, checked in the order assigned, left, no
                // contribution. A member who holds a gift and has since left is marked only as
                // assigned.
                if (HasBeenDistributed(data.uid))
                {
                    itemData.hasBeenDistributed = true;
                }
                else if(HasLeftAlliance(data.uid)){
                    itemData.hasLeftAlliace = true;
                }
                else if (!HasContributed(data.uid))
                {
                    itemData.hasNotContributed = true;
                }

                canNotBeDistributed.Add(itemData);
            }

        }

        // Both groups sort by score descending and break ties by the larger title. For example,
        // scores 500, 500 and 120, with titles 2 and 4 on the 500s, give title 4, then title 2,
        // then 120.
        canBeDistributed.Sort(CompareCanBeDistributed);   

        canNotBeDistributed.Sort(CompareCanBeDistributed);

        // leaderView keeps every eligible member above every ineligible one, so the creator sees
        // assignable targets first.
        MergeDataList(leaderView, canBeDistributed, canNotBeDistributed);
        MergeDataList(memberView, canBeDistributed, canNotBeDistributed);

        // memberView drops that grouping and ranks everyone by score, then title, then ascending
        // uid.
        memberView.Sort(CompareCanNotBeDistributed);        

		if(PlayerData.inst.allianceData != null)
        {
            ShowMemberView(IsAllianceLeader());
        }

	}

    void MergeDataList(List<AllianceMemberItemData> desList, List<AllianceMemberItemData> firstSrc, List<AllianceMemberItemData> secondSrc) {
        desList.AddRange(firstSrc);
        desList.AddRange(secondSrc);
    }

    //2015.2.2.显示左边联盟成员数据
	void ShowMemberView(bool isAllianceLeader)
	{
        List<AllianceMemberItemData> data = null;
        // The creator sees the eligible-first view only while some gift is unassigned. Everyone
        // else, and the creator once all gifts are out, sees the plain ranking.
        if (isAllianceLeader && !AreAllRewardsDistributed())
        {
            data = leaderView;
        }
        else {
            data = memberView;
        }

        for (int i = 0; i < data.Count; i++)
        {
            // Each row is cloned from the template and parented to the grid with position and
            // scale reset, so the grid can place it.
            GameObject go = GameObject.Instantiate(memberTemplate);
            go.transform.parent = leftGrid.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
			go.SetActive(true);

            AllianceMemberItemRender render = go.GetComponent<AllianceMemberItemRender>();
            // Unsubscribed in ClearMemberRenderList before the row is destroyed.
            render.OnClickedHandler += OnMemberClickedHandler;
            render.FeedData(data[i], rewardNotReady);

            memberRenderList.Add(render);
        }
		leftGrid.repositionNow = true;
        // Preselects the first row. For non-creators the handler ignores the call, so nothing is
        // selected.
        OnMemberClickedHandler(memberRenderList[0]);

	}

    //2015.2.2.右边联盟活动奖励数据
	void UpdateAllianceRewards()
	{	

        // When the server reported no reward, the notice depends on the fight end: after it, the
        // reward is not ready yet; before it, gifts can only be given after the war.
        if (rewardNotReady) {
            noAllianceReward.gameObject.SetActive(true);
            condition.gameObject.SetActive(false);
            distributeBtn.gameObject.SetActive(false);
            if (IsActivityFightEnd())
            {
                noAllianceReward.text = Utils.XLAT(REWARD_NOT_READY);
            }
            else {
                noAllianceReward.text = Utils.XLAT(REWARD_DISTRIBUTE_AFTER_WAR);
            }
        }
        else {
            // Without reward data nothing is built on the right side.
            if (rewardData != null && rewardData.reward_list != null)
            {
                rewardDataList.Clear();
                for (int i = 0; i < rewardData.reward_list.Count; i++)
                {
                    int index = rewardData.reward_list[i].index;
                    int item_id = rewardData.reward_list[i].item_id;
                    // Each reward_list entry is a single gift, so the count shown is fixed at 1.
                    int count = 1;
                    ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(item_id);

                    AllianceRewardItemData data = new AllianceRewardItemData();
                    data.uid = rewardData.reward_list[i].uid;
                    data.count = count;
                    data.itemInfo = info;
                    // index and itemId together identify the entry, both in the assignment request
                    // and in UpdateRewardData.
                    data.index = index;
                    data.itemId = item_id;

                    rewardDataList.Add(data);
                }
                ShowRewardView();
            }
        }		

	}

    void ShowRewardView() {
        if (rewardDataList.Count > 0)
        {
            for (int i = 0; i < rewardDataList.Count; i++)
            {
                GameObject go = GameObject.Instantiate(rewardTemplate);
                go.transform.parent = rightGrid.transform;
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;
                go.SetActive(true);

                AllianceRewardItemRender render = go.GetComponent<AllianceRewardItemRender>();
                render.OnClickedHandler += OnRewardClickedHandler;
                render.FeedData(rewardDataList[i]);

                rewardRenderList.Add(render);
            }

            rightGrid.repositionNow = true;

            distributeBtn.gameObject.SetActive(true);
            noAllianceReward.gameObject.SetActive(false);
            // Non-creators see the button but disabled, and the one-gift notice is shown only to
            // the creator.
            if (IsAllianceLeader())
            {
                popupTitle.text = Utils.XLAT(POPUP_TITLE);
                distributeBtn.isEnabled = true;
                condition.gameObject.SetActive(true);
            }
            else
            {
                popupTitle.text = Utils.XLAT(ALLIANCE_REWARD);
                distributeBtn.isEnabled = false;
                condition.gameObject.SetActive(false);
            }
        }
        else {
            // An empty reward_list ends like the not-ready case, but after the fight it shows the
            // no-reward hint instead.
            noAllianceReward.gameObject.SetActive(true);
            condition.gameObject.SetActive(false);
            distributeBtn.gameObject.SetActive(false);
            if (IsActivityFightEnd())
            {
               
                noAllianceReward.text = Utils.XLAT(NO_ALLIANCE_REWARD);
            }
            else
            {
                noAllianceReward.text = Utils.XLAT(REWARD_DISTRIBUTE_AFTER_WAR);
            }
        }
    }
    
    //1.左栏成员排序
    #region UI refresh
    int CompareCanBeDistributed(AllianceMemberItemData dataL, AllianceMemberItemData dataR)
    {
        // Math.Sign turns the difference into -1, 0 or 1, and subtracting L from R puts larger
        // values first.
        if (dataL.score == dataR.score)
        {
            return System.Math.Sign(dataR.title - dataL.title);
        }
        else
        {
            return System.Math.Sign(dataR.score - dataL.score);
        }
    }
    //2.左栏成员排序
    int CompareCanNotBeDistributed(AllianceMemberItemData dataL, AllianceMemberItemData dataR)
    {
        if (dataL.score == dataR.score)
        {
            if (dataL.title == dataR.title)
            {
                // Ascending uid as the last tie-break, so members with equal score and title keep
                // a fixed order.
                return System.Math.Sign(dataL.uid - dataR.uid);
            }
            else
            {
                return System.Math.Sign(dataR.title - dataL.title);
            }
        }
        else
        {
            return System.Math.Sign(dataR.score - dataL.score);
        }
    }

    bool IsActivityFightEnd()
    {
        bool ret = false;
        // Strictly after FightEndTime; an equal timestamp still counts as not ended.
        if (NetServerTime.inst.ServerTimestamp > ActivityManager.Intance.allianceWar.FightEndTime)
        {
            ret = true;
        }
        return ret;
    }

    #endregion

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        // Destroys the rows and empties the lists; the selection fields are not reset here.
        ClearData();
    }

    //2015.2.2.回调
    //点击按钮回调
    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup(ID, null);
    }    

    void ClearData()
    {
        ClearMemberRenderList();
        ClearRewardRenderList();
        ClearMemeberLists();
        ClearRewardsLists();
    }

    void ClearMemeberLists()
    {
        canBeDistributed.Clear();
        canNotBeDistributed.Clear();
        leaderView.Clear();
        memberView.Clear();
    }

    void ClearRewardsLists()
    {
        rewardDataList.Clear();
    }

    void ClearMemberRenderList() {
        for (int i = 0; i < memberRenderList.Count; i++)
        {
            // The row is detached and hidden before Destroy because Unity destroys objects only at
            // the end of the frame; this takes it out of the grid at once. Removing the click
            // handler stops further callbacks into this popup.
            memberRenderList[i].gameObject.transform.parent = null;
            memberRenderList[i].gameObject.SetActive(false);
            memberRenderList[i].OnClickedHandler -= OnMemberClickedHandler;
            GameObject.Destroy(memberRenderList[i].gameObject);
        }
        memberRenderList.Clear();
    }

    void ClearRewardRenderList() {
        for (int i = 0; i < rewardRenderList.Count; i++)
        {
            rewardRenderList[i].gameObject.transform.parent = null;
            rewardRenderList[i].gameObject.SetActive(false);
            rewardRenderList[i].OnClickedHandler -= OnRewardClickedHandler;
            // The item icon renderer is released before its row is destroyed.
            rewardRenderList[i].itemRender.Release();
            GameObject.Destroy(rewardRenderList[i].gameObject);
        }
        rewardRenderList.Clear();
    }

    void OnMemberClickedHandler(AllianceMemberItemRender render)
    {
        // Only the creator can select. A single member stays selected, and clicking the selected
        // row again leaves it selected.
        if (IsAllianceLeader())
        {
            if (null == currentSelectedMember)
            {
                currentSelectedMember = render;
                currentSelectedMember.Select = true;
            }
            else if (currentSelectedMember != render)
            {
                currentSelectedMember.Select = false;
                currentSelectedMember = render;
                currentSelectedMember.Select = true;
            }
        }
    }

    void OnRewardClickedHandler(AllianceRewardItemRender render)
    {
        if (IsAllianceLeader())
        {
            if (null == currentSelectedReward)
            {
                currentSelectedReward = render;
                currentSelectedReward.Select = true;
            }
            else if (currentSelectedReward != render)
            {
                currentSelectedReward.Select = false;
                currentSelectedReward = render;
                currentSelectedReward.Select = true;
            }

            // The button is enabled only for a gift with uid 0, meaning not yet assigned; picking
            // an assigned gift disables it.
            if (currentSelectedReward.Data.uid == 0)
            {
                distributeBtn.isEnabled = true;
            }
            else
            {
                distributeBtn.isEnabled = false;
            }
        }
    }


    public void OnDistributeBtnClicked() {
        // Checks run in order: both picks made, member holds no gift, member still in the
        // alliance, positive score. The first failure shows its toast and sends nothing.
        if (IsAllianceLeader())
        {
            if (null != currentSelectedMember && null != currentSelectedReward)
            {
                if (HasBeenDistributed(currentSelectedMember.Data.uid))
                {
                    UIManager.inst.toast.Show(Utils.XLAT(ASSIGNED));
                }
                else
                {
                    if (HasLeftAlliance(currentSelectedMember.Data.uid))
                    {
                        UIManager.inst.toast.Show(Utils.XLAT(NOT_IN_ALLIANCE));
                    }
                    else
                    {
                        if (!HasContributed(currentSelectedMember.Data.uid))
                        {
                            UIManager.inst.toast.Show(Utils.XLAT(ZERO_SCORE));
                        }
                        else
                        {
                            // Remembered so the success callback can mark this exact gift as
                            // assigned.
                            distributedReward = currentSelectedReward;
                            if (!_parameter.isWarRuning && _parameter.roundData != null)
                            {
                                SendPeakednessBattleDistributeRequest(DistributeReqeusetCallback, true);
                            }
                            else
                            {
                                SendDistributeRequest(DistributeReqeusetCallback, true);
                            }
                        }
                    }
                }
            }
        else {
            UIManager.inst.toast.Show(Utils.XLAT(NOT_ALL_SELECTED));
        }
        }
    }

	void OnRequestCallback(bool ret, object data)
	{	
		if(ret && rewardData != null)
		{    
            UpdateAllianceMembers();
            UpdateAllianceRewards();            
		}
    }
	
	void UpdateRewardData()
	{		
        if (null != distributedReward)
        {
            // Writes the selected member's uid into every reward_list entry whose item_id and
            // index match the gift, so the rebuild shows it as assigned without a refetch. It
            // reads currentSelectedMember, so it must run before the selection is cleared.
            for (int i = 0; i < rewardData.reward_list.Count; i++)
            {
                if (rewardData.reward_list[i].item_id == distributedReward.Data.itemId && rewardData.reward_list[i].index == distributedReward.Data.index)
                {
                    rewardData.reward_list[i].uid = currentSelectedMember.Data.uid;
                }
            }
        }		
	}

	private void Decode(object orgData)
	{	
		// Null input leaves rewardData unchanged. A table whose "ret" key maps to null marks the
		// reward as not ready and keeps the old data. Otherwise the table is turned into JSON and
		// read into AllianceRewardData.
		if(orgData == null)
		{			
			return;
		}
        Hashtable table = orgData as Hashtable;
        if (table.ContainsKey("ret") && table["ret"] == null) {
            rewardNotReady = true;
            return;
        }

		string strData = Utils.Object2Json(orgData);		
        rewardData = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<AllianceRewardData>(strData);		
	}

	//1.请求数据流程，先请求活动数据
	private void RequestAllianceAwardCallback(bool ret, object data)
	{
		if(ret)
		{
            // Unity's == reports a destroyed object as null, so if the popup closed while the
            // request ran, the chain stops here.
            if (this == null) {
                return;
            }
			
			// Second step: member info is fetched without blocking the screen, and its callback
			// builds both sides.
			SendGetAllianceMemberRequest(AllianceMemberRequestCallback, false);
		}
	}

	private void RequestAllianceAward(Action<bool, object> callback, bool blockScreen = false)
	{
		// Decode runs before the callback, so rewardData is ready when the chain continues. A
		// failed response skips Decode but still reaches the callback with false.
		MessageHub.inst.GetPortByAction("AC:getAllianceReward").SendRequest(null, (bool ret, object data) => {
			if(ret) Decode(data);
			if (callback != null) callback(ret, data);
		}, blockScreen);
	}

    private void RequestPeakednessBattleAward(Action<bool, object> callback, bool blockScreen = false) {
        Hashtable postData = new Hashtable();
        // Same flow as RequestAllianceAward, but for one phase identified by the round's Key.
        postData.Add("phase", _parameter.roundData.Key);
        MessageHub.inst.GetPortByAction("anniversary2:getPhaseAllianceRewardInfo").SendRequest(postData, (bool ret, object data) =>
        {
            if (ret) Decode(data);
            if (callback != null) callback(ret, data);
        }, blockScreen);
    }

    private void DistributeReqeusetCallback(bool ret, object data)
    {
        // On success the local entry is updated, every row destroyed, selections reset and both
        // sides rebuilt from rewardData without a new fetch. A failure changes nothing.
        if (ret)
        {
            UpdateRewardData();
            ClearData();
            currentSelectedMember = null;
            currentSelectedReward = null;
            UpdateAllianceMembers();
            UpdateAllianceRewards();
        }
    }
    //2015.2.2.按钮回调
    private void SendDistributeRequest(Action<bool, object> callback, bool blockScreen = false)
	{
		Hashtable postData = new Hashtable();
        // idx joins rank, item id and entry index with colons; for example, rank 3, item 1001 and
        // index 2 give "3:1001:2".
        postData["idx"] = rewardData.rank + ":" + currentSelectedReward.Data.itemId.ToString() + ":" + currentSelectedReward.Data.index.ToString();        
		postData["to_uid"] = currentSelectedMember.Data.uid;		
		MessageHub.inst.GetPortByAction("AC:assignAllianceReward").SendRequest(postData, (bool ret, object data) => {
			if (callback != null) callback(ret, data);
		}, blockScreen);
	}

    private void SendPeakednessBattleDistributeRequest(Action<bool, object> callback, bool blockScreen = false)
    {
        Hashtable postData = new Hashtable();
        postData["phase"] = _parameter.roundData.Key;
        // Same key layout as idx, sent as item_idx together with the phase.
        postData["item_idx"] = rewardData.rank + ":" + currentSelectedReward.Data.itemId.ToString() + ":" + currentSelectedReward.Data.index.ToString(); ;
        postData["to_uid"] = currentSelectedMember.Data.uid;
        MessageHub.inst.GetPortByAction("anniversary2:assignPhaseAllianceReward").SendRequest(postData, (bool ret, object data) =>
        {
            if (callback != null) callback(ret, data);
        }, blockScreen);
    }

	private void AllianceMemberRequestCallback(bool ret, object data)
	{
		if(ret)
		{
            if (this == null) {
                return;
            }

			UpdateAllianceMembers();
			UpdateAllianceRewards();
		}
	}

    private void SendGetAllianceMemberRequest(Action<bool, object> callback,bool blockScreen = true)
	{
		Hashtable postData = new Hashtable ();
		postData ["alliance_id"] = PlayerData.inst.allianceId;
		
		MessageHub.inst.GetPortByAction ("Alliance:getAllianceMemberInfo").SendRequest (postData, (bool ret, object data) => {
			// The callback runs only on success, so a failed member fetch leaves the popup with
			// just its static labels. The response is not read here; UpdateAllianceMembers takes
			// members from PlayerData.inst.allianceData.
			if(ret)
			{
                if (callback != null)
                {
                    callback(ret, data);
                }

			}
		}, blockScreen);
	}

}
