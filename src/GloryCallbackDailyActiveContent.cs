/*
 * Shows daily activity reward chests spread along a progress bar and a list of players who sent
 * feedback. On the first Show it builds one chest per config entry and requests the feedback list;
 * UpdateUI runs as that request's callback, adds the player rows and writes the remaining-time
 * label. Refresh rewrites that label every second while DailyRewardRemainTime is positive. After a
 * successful claim, OnRefreshChests recomputes each chest's state by walking _chests with the same
 * config positions.
 */
using UnityEngine;
using UI;
using System.Collections.Generic;

public class GloryCallbackDailyActiveContent : MonoBehaviour, IContentView
{
    public UIProgressBar progressBar;
    public NormalChestItem itemPrefab;
    public GameObject chestContainer;
    public GloryCallbackActivityFeedbackItemRenderer playerPrefab;
    public UITable grid;
    public UILabel progressValue;
    public UIScrollView scrollView;
    public UILabel emptyTip;


    public UILabel remainTime;

    /// <summary>
    /// Set in OnDestroy and checked by the claim callback, so a server reply that arrives after
    /// destruction does nothing.
    /// </summary>
    private bool _isDestroy = false;





    Vector3 _startPoint = Vector3.zero;


    /// <summary>
    /// Guards the one-time build in Show; GetChestItem and GetPlayerItem always create new
    /// children, so running them again would duplicate rows.
    /// </summary>
    private bool _init = false;

    /// <summary>
    /// Holds the chests in config order; OnRefreshChests reads _chests[i] for config entry i, so
    /// the two lists must stay the same length and order.
    /// </summary>
    private List<NormalChestItem> _chests = new List<NormalChestItem>();

    private List<GloryCallbackActivityFeedbackItemRenderer> _players = new List<GloryCallbackActivityFeedbackItemRenderer>();

    void OnDestroy()
    {
        _isDestroy = true;
    }

    void UpdateUI()
    {
        UpdatePlayer();


        Refresh(0);
    }

    void UpdatePlayer()
    {
        // Each row is appended with no earlier clearing; this is only reached through the one
        // fetch started in the first Show.
        var list = GloryCallbackActivityPayload.Instance.FeedbackData;

        if(list != null)
        {
            for(int i = 0; i<list.Count; i++)
            {
                var item = GetPlayerItem();
                item.SetData(list[i]);
            }

        }

        if (list == null || list.Count == 0)
        {
            emptyTip.gameObject.SetActive(true);
        }
        else
        {
            emptyTip.gameObject.SetActive(false);
        }

        grid.Reposition();
        scrollView.ResetPosition();
    }

    /// <summary>
    /// The int parameter only matches the secondEvent signature and is not used. At zero or below
    /// it unsubscribes but still writes the label once.
    /// </summary>
    void Refresh(int time)
    {
        var remain = GloryCallbackActivityPayload.Instance.Activity.DailyRewardRemainTime;
        if (remain <= 0)
        {
            Oscillator.Instance.secondEvent -= Refresh;
        }

        remainTime.text = Utils.FormatTime(remain, true, true, true);


    }

    /// <summary>
    /// Each chest i is placed at startPos.x + width * (i + 1) / len, so the last chest sits at the
    /// bar's end; with len 4 and width 400 the offsets are 100, 200, 300 and 400.
    /// </summary>
    void UpdateChests()
    {
        var list = ConfigManager.inst.DB_CallbackActiveReward.GetTotalData();

        int len = list.Count;

        var startPos = progressBar.foregroundWidget.transform.localPosition;
        var width = progressBar.foregroundWidget.width;
        var foreachValue = 0f;

        var value = 0f;
        var claimIndex = 0;

        var forachPValue = 0f;

        long preValue = 0;

        for (int i = 0; i<len;i++)
        {
            var item = GetChestItem();
            item.onClaimHandler = OnClaimHandler;
            item.onShowManifestHandler = OnManifesetChestShow;
            

           

            var data = list[i];
            var claim = GloryCallbackActivityPayload.Instance.OnlineUser.HasClaim(data.internalId);
            item.SetData(data.GetRewardData());
            item.SetTarget(data.ActiveScore);

            item.Index = i;
            item.RewardIndex = (int)data.internalId;

            if (GloryCallbackActivityPayload.Instance.OnlineUser.ActiveValue < data.ActiveScore)
            {
                item.ShowLock();

                // The partial fraction is set at the first locked chest; a later locked chest
                // recomputes it only while it is still zero.
                if(forachPValue ==0)
                {
                    forachPValue = ((float)(GloryCallbackActivityPayload.Instance.OnlineUser.ActiveValue - preValue) / (data.ActiveScore - preValue));
                }

            }
            else
            {

                if (claim)
                {
                    item.ShowClaim();
                }
                else
                {
                    item.ShowFinish();
                }

                // preValue keeps the score of the last reached chest and is the base of the
                // partial segment toward the next one.
                preValue = data.ActiveScore;


                claimIndex += 1;
            }

            

            var tempValue = ((float)(i + 1) / len);
            foreachValue = startPos.x + width * tempValue;


            var temp = Vector3.zero;
            temp.x = foreachValue;
            temp.y = item.transform.localPosition.y;
            temp.z = item.transform.localPosition.z;
            item.gameObject.transform.localPosition = temp;
        }

        // Example: len 4, two chests reached at scores 100 and 200, next at 300, ActiveValue 250:
        // fraction = (250-200)/(300-200) = 0.5, value = 2/4 + 0.5 * 1/4 = 0.625, which lies
        // between the second and third chest positions.
        value = ((float)claimIndex / len) + (forachPValue) * (1f / len);
        progressBar.value = value;

        progressValue.text = GloryCallbackActivityPayload.Instance.OnlineUser.ActiveValue.ToString();
    }

    /// <summary>
    /// index is the chest's list position and goes only into the analytics event; internalId picks
    /// the reward to claim.
    /// </summary>
    void OnClaimHandler(int index, int internalId)
    {
        GloryCallbackActivityPayload.Instance.ClaimCallbackUserFeedbackActiveReward(internalId, () =>
        {
            // The claim reply can arrive after the panel is destroyed; the flag stops the refresh
            // from touching destroyed objects.
            if (_isDestroy)
                return;

            GloryCallbackActivityPayload.Instance.PushBi("glory_callback_claim_active_feedback_package", "index", index, "package", internalId);
            OnRefreshChests();
        }
        );
    }

    void OnRefreshChests()
    {
        var list = ConfigManager.inst.DB_CallbackActiveReward.GetTotalData();

        var len = list.Count;

        // Only lock, finish and claim states are updated here; the bar value and chest positions
        // from UpdateChests stay as they were.
        for (int i = 0; i < len; i++)
        {
            var data = list[i];
            var item = _chests[i];

            var claim = GloryCallbackActivityPayload.Instance.OnlineUser.HasClaim(data.internalId);

            if (GloryCallbackActivityPayload.Instance.OnlineUser.ActiveValue < data.ActiveScore)
            {
                item.ShowLock();
            }
            else
            {

                if (claim)
                {
                    item.ShowClaim();
                }
                else
                {
                    item.ShowFinish();
                }
            }
        }
    }

    void OnManifesetChestShow(bool isShow = false)
    {
    }

    /// <summary>
    /// Instantiates a new chest under chestContainer on every call and records it in _chests.
    /// </summary>
    private NormalChestItem GetChestItem()
    {
        var item = NGUITools.AddChild(chestContainer.gameObject, itemPrefab.gameObject);
        item.SetActive(true);

        var ui = item.GetComponent<NormalChestItem>();
        _chests.Add(ui);

        return ui;
    }

    private GloryCallbackActivityFeedbackItemRenderer GetPlayerItem()
    {
        var item = NGUITools.AddChild(grid.gameObject, playerPrefab.gameObject);
        item.SetActive(true);

        var ui = item.GetComponent<GloryCallbackActivityFeedbackItemRenderer>();

        _players.Add(ui);

        return ui;
    }

    public void Show()
    {
        // The chests come from local config and are built at once; the player list waits for the
        // server fetch, which then calls UpdateUI.
        if (!_init)
        {
            UpdateChests();
            GloryCallbackActivityPayload.Instance.FecthCallbackUserFeedbackActiveList(UpdateUI);
            _init = true;
        }

        var remain = GloryCallbackActivityPayload.Instance.Activity.DailyRewardRemainTime;
        // Only subscribes while time remains, removing first so repeated Show calls never stack
        // handlers.
        if (remain > 0)
        {
            Oscillator.Instance.secondEvent -= Refresh;
            Oscillator.Instance.secondEvent += Refresh;
        }
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Nothing is released here; the Refresh subscription is dropped by Hide, or by Refresh itself
    /// once time runs out.
    /// </summary>
    public void Clear()
    {

    }

    public void Dispose()
    {

    }

    public void Hide()
    {
        Oscillator.Instance.secondEvent -= Refresh;
        gameObject.SetActive(false);
    }
}
