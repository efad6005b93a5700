/*
 * Builds the event center dialog from the activity manager's current state. Each activity the
 * manager reports as present becomes a UI data wrapper. All of them go into an icon grid, and all
 * except kingdom war also go into a looping banner carousel; both lists are sorted by configured
 * priority, then by end time. OnOpen builds the lists and subscribes to manager events once, and
 * OnShow starts or hides the carousel and records when activities were last viewed. Manager
 * refresh and finish events reload time-limit data and rebuild the UI. OnClose unsubscribes and
 * clears every banner item. The festival entrance and shop panels take the icon grid's place when
 * shown.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using UI;

public class ActivityMainDlg : Dialog
{
    public IconGroup group;
    public UIScrollView scrollView;
    public LoopAD  loop;
    public UILabel title;
    public ActivityFestivalShopPopup festivalShop;
    public ActivityFestivalShopEntrancePopup festivalEntrance;
    /// <summary>
    /// Every banner item component the loop has passed to OnAdItemInit, kept without duplicates so
    /// OnClose can clear each one.
    /// </summary>
    private List<ActivityADItem> totalAdItems = new List<ActivityADItem>();
    /// <summary>
    /// Activities shown as icons in the group; it holds every entry of _adActivityData plus kingdom
    /// war.
    /// </summary>
    private List<ActivityBaseUIData> activityData = new List<ActivityBaseUIData>();
    /// <summary>
    /// Activities shown in the banner loop; a loop index is used directly as an index into this
    /// list.
    /// </summary>
    private List<ActivityBaseUIData> _adActivityData = new List<ActivityBaseUIData>();
    /// <summary>
    /// Lets AddEventHandler subscribe only once across repeated UpdateUI calls; RemoveEventHandler
    /// resets it so the next open subscribes again.
    /// </summary>
    private bool init = false;

    /// <summary>
    /// Rebuilds both lists from scratch on each call. The order of the checks below doesn't affect
    /// what is displayed, because both lists are sorted at the end.
    /// </summary>
    void CreateUIData()
    {
        activityData.Clear();
        _adActivityData.Clear();
        ActivityBaseUIData data = null;
        // Kingdom war is added only to the icon list, never to the banner loop.
        if (!ActivityManager.Intance.kingdomWarData.IsEmpty())
        {
            data = new KingdomWarActivityUIData();
            data.Data = ActivityManager.Intance.kingdomWarData;
            activityData.Add(data);
        }
        if (ActivityManager.Intance.pitData.IsActivityShouldOpen)
        {
            data = new PitActivityUIData();
            data.Data = ActivityManager.Intance.pitData;
            activityData.Add(data);
            _adActivityData.Add(data);
        }
        if (!ActivityManager.Intance.dkArenaActivity.IsEmpty())
        {
            data = new DKArenaActivityUIData();
            data.Data = ActivityManager.Intance.dkArenaActivity;
            activityData.Add(data);
            _adActivityData.Add(data);
        }
        if (!ActivityManager.Intance.worldBoss.IsEmpty())
        {
            data = new WorldBossActivityUIData();
            data.Data = ActivityManager.Intance.worldBoss;
            activityData.Add(data);
            _adActivityData.Add(data);
        }
        // Alliance war is skipped while the peakedness battle is open, and the peakedness block
        // below needs it open, so at most one of the two is listed.
        if (!ActivityManager.Intance.PeakednessBattle.IsOpend && !ActivityManager.Intance.allianceWar.IsEmpty())
        {
            data = new AllianceWarActivityUIData();
            data.Data = ActivityManager.Intance.allianceWar;
            activityData.Add(data);
            _adActivityData.Add(data);
        }
        if (!ActivityManager.Intance.personalData.IsEmpty())
        {
            data = new PersonalActivityUIData();
            data.Data = ActivityManager.Intance.personalData;
            // Personal and knight activities are dropped once their wrapper reports finished, even
            // though the manager still has their data.
            if (!data.IsFinish())
            {
                activityData.Add(data);
                _adActivityData.Add(data);
            }
        }

        //AM Portal
        if (ActivityManager.Intance.isPortalExist)
        {
            // The portal entry is added without assigning Data.
            data = new AllianceBossActivityUIData();
            activityData.Add(data);
            _adActivityData.Add(data);
        }
        //Had Alliance Round
        if (ActivityManager.Intance.HadAllianceActivity())
        {
            data = new AllianceActivityUIData();
            data.Data = ActivityManager.Intance.GetRoundData(ActivityBaseData.ActivityType.AllianceActivity);
            activityData.Add(data);
            _adActivityData.Add(data);
        }

        if (ActivityManager.Intance.HadTimeLimitActivity())
        {
            data = new TimeLimtActivityUIData();
            data.Data = ActivityManager.Intance.GetRoundData(ActivityBaseData.ActivityType.TimeLimit);
            activityData.Add(data);
            _adActivityData.Add(data);

        }
        // One entry per festival, so two running festivals give two icons and two banners.
        for (var i = 0; i < ActivityManager.Intance.festivals.Count; i++) 
        {
            data = new FestivalActivityUIData();
            data.Data = ActivityManager.Intance.festivals[i];
            activityData.Add(data);
            _adActivityData.Add(data);
        }
        if (ActivityManager.Intance.knightData.isContainActivity)
        {
            data = new KnightActivityUIData();
            data.Data = ActivityManager.Intance.knightData;
            if (!data.IsFinish())
            {
                activityData.Add(data);
                _adActivityData.Add(data);
            }
        }

        if (ActivityManager.Intance.PeakednessBattle.IsOpend)
        {
            data = new PeakednessBattleUIData();
            data.Data = ActivityManager.Intance.PeakednessBattle;
            activityData.Add(data);
            _adActivityData.Add(data);
        }

        if (ActivityManager.Intance.InRelocationData.IsStart())
        {
            data = new InRelocationUIData();
            data.Data = ActivityManager.Intance.InRelocationData;
            activityData.Add(data);
            _adActivityData.Add(data);
        }
        if (ActivityManager.Intance.OutRelocationData.IsStart())
        {
            data = new OutRelocationUIData();
            data.Data = ActivityManager.Intance.OutRelocationData;
            activityData.Add(data);
            _adActivityData.Add(data);
        }

        // Both lists use the same comparison, so activities present in both appear in the same
        // relative order in the grid and in the carousel.
        activityData.Sort(Compare);
        _adActivityData.Sort(Compare);
    }
    /// <summary>
    /// Orders by ascending configured priority for the event key, then by earlier end time. For
    /// example, priorities 2 and 5 put the priority-2 activity first whatever the end times. With
    /// equal priorities and end times 1000 and 900, the one ending at 900 comes first.
    /// </summary>
    private int Compare(ActivityBaseUIData a,ActivityBaseUIData b)
    {
        int priorityA = ConfigManager.inst.DB_ActivityPriority.GetPriority(a.EventKey);
        int priorityB = ConfigManager.inst.DB_ActivityPriority.GetPriority(b.EventKey);
	    if(priorityA != priorityB)
		{
			return priorityA.CompareTo(priorityB);
		}
		else
		{
			return a.EndTime.CompareTo(b.EndTime);
		}
    }
    /// <summary>
    /// UpdateUI may close this dialog right away when the manager reports no activity at all.
    /// </summary>
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        UpdateUI();
        //每次打开这个界面说明已经看过storm的信息了，设置WorldBossActivityPayload的刷新标志为false
        WorldBossActivityPayload.Instance.NeedToRefreshActivityMainDlg = false;
    }
    public override void OnShow(UIControler.UIParameter orgParam)
    {
	    base.OnShow(orgParam);
        
        // The carousel plays only when there is at least one banner; otherwise its object is
        // hidden.
        if(_adActivityData.Count> 0)
        {
            NGUITools.SetActive(loop.gameObject,true);
            loop.StartPlay();
        }
        else
        {
            NGUITools.SetActive(loop.gameObject,false);
        }
        
        //同时打开这个界面，刷新串通的信息
        if (WorldBossActivityPayload.Instance.NeedToRefreshActivityMainDlg)
        {
            OnRefreshHandler();
            WorldBossActivityPayload.Instance.NeedToRefreshActivityMainDlg = false;
        }

        // Showing the dialog clears the new-activity flag and stores the current server timestamp
        // for this user.
        ActivityManager.Intance.HasNewActivty = false;

        PlayerPrefsEx.SetIntByUid("NEW_ACTIVITY_TIME", NetServerTime.inst.ServerTimestamp);
        // The scroll reset is deferred by a tiny delay instead of running inline, so it happens
        // after the content built earlier has been laid out.
        Utils.ExecuteInSecs(0.001f, () =>
        {
            this.scrollView.ResetPosition();
        });
    }
    
    /// <summary>
    /// Closes the dialog when no activity exists. Otherwise it rebuilds the data and sets the
    /// loop's index range from the banner count. It then recreates the icons and hides both
    /// festival panels, so the icon grid is the visible view.
    /// </summary>
    private void UpdateUI()
    {
		if(!ActivityManager.Intance.isActivityExist)
        {
            UIManager.inst.CloseDlg();
            return;
        }
        CreateUIData();
        title.text = ScriptLocalization.Get("event_center_name", true);
	    loop.minIndex = 0;
	    // Three banners give loop indices 0 to 2.
	    loop.maxIndex = _adActivityData.Count - 1;
        group.CreateIcon(GetIconData());
        Utils.ExecuteInSecs(0.001f, () =>
        {
            this.scrollView.ResetPosition();
            // Turning the scroll view object off and on runs its disable and enable handling again
            // after the reset.
            scrollView.gameObject.SetActive(false);
            scrollView.gameObject.SetActive(true);
        });
        // Called on every update; it subscribes only the first time because of init.
        AddEventHandler();
        group.gameObject.SetActive(true);

        festivalEntrance.Hide();
        festivalShop.Hide();
    }

    /// <summary>
    /// Finds the banner index of the first activity with this id and selects it in the loop. The
    /// entrance panel is shown in place of the icon grid and the shop panel.
    /// </summary>
    public void ShowFestivalEntrance(long activityId)
    {
        int i = -1;
        for (var j = 0; j < this._adActivityData.Count; j++)
        {
            if (_adActivityData[j].ActivityID == activityId)
            {
                i = j;
                break;
            }
        }
        festivalEntrance.Show(activityId);
        loop.SetSelected(i);
        festivalShop.Hide();
        group.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the shop panel and hides the entrance and the grid; the loop's selection is left as it
    /// was.
    /// </summary>
    public void ShowFestvialShop(long activityId)
    {
        festivalShop.Show(activityId);
        festivalEntrance.Hide();
        group.gameObject.SetActive(false);
    }

    /// <summary>
    /// Loop callback that receives an item object and the data index it should display. The item is
    /// recorded once for cleanup, and an index past the banner list leaves the item's data
    /// unchanged.
    /// </summary>
    private void OnAdItemInit(GameObject go, int index)
    {
        ActivityADItem item = go.GetComponent<ActivityADItem>();
        if (!totalAdItems.Contains(item))
        {
            totalAdItems.Add(item);
        }
        if (index < _adActivityData.Count)
        {
            item.SetData(_adActivityData[index]);
        }
    }
    /// <summary>
    /// Converts activity data into icon data in sorted order, skipping entries whose normal icon
    /// data is null, so the grid can have fewer icons than activityData.
    /// </summary>
    private List<IconData> GetIconData()
    {
        List<IconData> list = new List<IconData>();
        for (int i = 0; i < activityData.Count; ++i)
        {
            IconData item = activityData[i].GetNormalIconData();
            if (item != null)
            {
                list.Add(activityData[i].GetNormalIconData());
            }
        }
        return list;
    }
    private void AddEventHandler()
    {
        if (!init)
        {
            loop.OnItemInHandler += OnAdItemInit;
            // The time-limit finish event and the general finish event both lead to the same
            // reload.
            ActivityManager.Intance.OnTimeLimitActivityFinish += OnFinishHandler;
            ActivityManager.Intance.OnActivtyRefresh += OnRefreshHandler;
            ActivityManager.Intance.OnActivityFinished += OnFinishHandler;
            init = true;
        }
    }
    /// <summary>
    /// Passes UpdateUI as the callback of the time-limit data load, so the rebuild is tied to that
    /// load.
    /// </summary>
    private void OnFinishHandler()
    {
        ActivityManager.Intance.LoadTimeLimitActivityData(UpdateUI);
    }
    private void OnNewRoundHandler()
    {
        
    }
    
    private void OnRefreshHandler()
    {
        // If no activity is left, the dialog goes back to the previous one instead of reloading.
        if (!ActivityManager.Intance.isActivityExist)
        {
            UIManager.inst.BackToPreDlg();
            return;
        }
        ActivityManager.Intance.LoadTimeLimitActivityData(UpdateUI);
    }
    /// <summary>
    /// Unsubscribes all four handlers that AddEventHandler attached and resets init.
    /// </summary>
    private void RemoveEventHandler()
    {
        init = false;
        loop.OnItemInHandler -= OnAdItemInit;
        ActivityManager.Intance.OnTimeLimitActivityFinish -= OnFinishHandler;
        ActivityManager.Intance.OnActivtyRefresh -= OnRefreshHandler;
        ActivityManager.Intance.OnActivityFinished -= OnFinishHandler;
    }
    public void OnCloseHandler()
    {
        UIManager.inst.CloseDlg();
    }
    private void Clear()
    {
        group.Dispose();
        loop.Stop();
    }
    /// <summary>
    /// After unsubscribing and clearing the icons, the loop and the banner items, dragon knight
    /// mode with a finished battle switches back to city mode.
    /// </summary>
    public override void OnClose(UIControler.UIParameter orgParam)
	{
	    base.OnClose(orgParam);
        RemoveEventHandler();
        Clear();

        foreach (var adItem in totalAdItems)
        {
            adItem.Clear();
        }
        totalAdItems.Clear();
        if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.DragonKnight)
        {
            if (BattleManager.Instance.IsFinish)
            {
                // The mode change is passed as the callback of the cloud cover rather than applied
                // here directly.
                UIManager.inst.Cloud.CoverCloud(delegate { GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.CityMode; });
            }
        }
    }
}
