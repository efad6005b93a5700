/*
 * Drives the mail dialog. A row of category toggles picks one mail list, and its entries are shown
 * in a recycled wrap-content list with pull-to-load paging, a multi-select editor and batch
 * actions: claim attachments, mark as read and delete. Opening the dialog wires events, takes the
 * mail controller from PlayerData, picks the starting toggle and calls SwitchType, which asks the
 * controller for the chosen category. SetMailList swaps in a list and starts its asynchronous
 * Init, and MailListInitCallBack then subscribes to the list's add, remove and update events and
 * fills displayList. Selection is kept as positions in displayList, so Refresh clears it. Closing
 * removes the handlers, unsubscribes from the list and stops a pending load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;

public class MailMainDlg : Dialog
{
    public UILabel titleLabel;
    public UIToggle[] toggles;
    public UIButton composeBtn;
    public List<MailTabEntry> tabList;
    /// <summary>
    /// Recycling list. Rows get non-positive real indices from 0 down to minIndex, and InitItem
    /// negates them to get positions in displayList.
    /// </summary>
    public UIWrapContent wc;
    public UIScrollView scrollView;
    public PageTabsMonitor pageTabsMonitor;

    public GameObject loadMoreSymbol;
    public UILabel loadingTip;
    public MailNoItemDisplay noItem;

    private MailList _currentMailList;
    private MailController controller;

    /// <summary>
    /// Maps toggle GameObject names to mail categories. SwitchType and CheckDefault look toggles up
    /// by name, so a toggle whose name is not a key is ignored.
    /// </summary>
    private Dictionary<string, MailCategory> _toggleToTypeMap = new Dictionary<string, MailCategory>();
    /// <summary>
    /// Snapshot of the current list's mails from GetMail, re-read on each refresh; row positions
    /// index into it.
    /// </summary>
    private List<AbstractMailEntry> displayList = new List<AbstractMailEntry>();
    /// <summary>
    /// Selected rows as positions in displayList, not mail ids. They only match the rows until
    /// displayList is reloaded, which is why Refresh and HideSubViews clear them.
    /// </summary>
    private List<int> selectIndex = new List<int>();

    /// <summary>
    /// Set while the list is pulled more than 200 units past its end; Update consumes it to start a
    /// single load.
    /// </summary>
    private bool shouldLoadMore = false;
    /// <summary>
    /// Category at the moment a load started. The load callback ignores its result if the tab has
    /// changed since then.
    /// </summary>
    private MailCategory loadingMailCategory = MailCategory.Message;
    private Coroutine loadMoreCoroutine = null;
    /// <summary>
    /// Blocks a second load while one is pending. Besides the load callback, SetMailList also
    /// resets it.
    /// </summary>
    private bool isLoadingMore = false;
    /// <summary>
    /// Set when a load returned no new mail. It suppresses further loads and switches the drag tip
    /// text until a list change resets it.
    /// </summary>
    private bool noMoreMail = false;

    public GameObject editor;
    public UISprite selectAllIcon;
    public UILabel editorSelectedCoutLabel1;
    public UILabel editorSelectedCoutLabel2;
    public UILabel editorSelectedCoutLabel3;    

    Parameter _parameter;
    /// <summary>
    /// Every render that InitItem has bound, so selection and refresh changes also reach rows that
    /// are off screen or recycled.
    /// </summary>
    List<MailListRender> allMailListRenders = new List<MailListRender>();

    public class Parameter : Dialog.DialogParameter
    {
        /// <summary>
        /// Category whose toggle CheckDefault marks to start active.
        /// </summary>
        public MailCategory category;
    }

    private void InitUI()
    {
        // Sorts the pooled children by position before the first layout pass.
        wc.SortBasedOnScrollMovement();
        wc.WrapContent();
    }

    void InitTopToggoles()
    {
        // Keys must match the toggle object names exactly. Dictionary.Add throws on a duplicate
        // key, so this must run only once per instance.
        _toggleToTypeMap.Add("Message", MailCategory.Message);
        _toggleToTypeMap.Add("BattleReport", MailCategory.BattleReport);
        _toggleToTypeMap.Add("Alliance", MailCategory.Alliance);
        _toggleToTypeMap.Add("System", MailCategory.System);
        _toggleToTypeMap.Add("Report", MailCategory.Report);
        _toggleToTypeMap.Add("Favorite", MailCategory.Favorite);
        _toggleToTypeMap.Add("Mod", MailCategory.Mod);
    }

    private void InitEvts()
    {
        composeBtn.onClick.Add(new EventDelegate(OnComposeBtnClicked));

        // Each toggle change goes through SwitchType, which ignores a toggle whose category is
        // already shown.
        for (int i = 0; i < toggles.Length; i++)
            toggles[i].onChange.Add(new EventDelegate(SwitchType));

        wc.onInitializeItem += InitItem;

        if (_currentMailList != null)
        {
            _currentMailList.mailAdded += OnMailAdded;
            _currentMailList.mailRemoved += OnMailRemoved;
            _currentMailList.mailUpdate += OnMailUpdate;
        }
    }

    private void RemoveEvts()
    {
        // Clear removes every handler on the button and toggles, not only the ones InitEvts added.
        composeBtn.onClick.Clear();
        for (int i = 0; i < toggles.Length; i++)
            toggles[i].onChange.Clear();

        ClearCurrentMailList();

        wc.onInitializeItem -= InitItem;

        // Stops a pull-to-load that is still waiting for its one-second delay.
        if (loadMoreCoroutine != null)
        {
            Utils.StopCoroutine(loadMoreCoroutine);
        }
    }

    private void InitItem(GameObject go, int wrapIndex, int realIndex)
    {
        // The wrap content hands out 0, -1, -2 and so on for successive rows, so negating gives
        // positions in displayList. For example, with 5 mails minIndex is -4, and wrap index -3
        // becomes row 3.
        realIndex = -realIndex;
        // A row is shown only for a position inside both displayList and the bounds range. With
        // one mail the range still allows position 1, which fails the Count test and is hidden; an
        // empty list hides every row.
        if (displayList != null && displayList.Count > 0 && realIndex < displayList.Count && realIndex <= -wc.minIndex && realIndex > -1)
        {
            go.SetActive(true);
            MailListRender render = go.GetComponent<MailListRender>();
            AbstractMailEntry data = displayList[realIndex];
            render.controller = controller;
            render.SetMailEntry(data);
            // A fresh MailRenderData each time carries the row position, so a recycled render
            // reports the row it now shows.
            MailRenderData renderData = new MailRenderData();
            renderData.mail = displayList[realIndex];
            renderData.realIndex = realIndex;
            render.data = renderData;
            // Restores the checked state from selectIndex, because this render object may have
            // shown another row before.
            renderData.isSelected = selectIndex.Contains(realIndex);
            render.Show();



            // Renders are recycled, so the handler is attached only while none is set, keeping one
            // OnRenderClick per render.
            if (render.EditorClick == null)
            {
                render.EditorClick += OnRenderClick;
            }

            if (!allMailListRenders.Contains(render))
            {
                allMailListRenders.Add(render);
            }
        }
        else
        {
            go.SetActive(false);
        }
    }

    void OnRenderClick(MailRenderData data)
    {
        // data.isSelected already holds the row's new state after the click. The editor panel
        // opens on any click to show the updated count.
        if (data.isSelected)
        {
            selectIndex.Add(data.realIndex);
        }
        else
        {
            selectIndex.Remove(data.realIndex);
        }

        ShowEditor();
    }

    public void AddMail()
    {
        // Bounds rule shared with Refresh, AfterMailAdded and OnSelectAllBtnClicked: rows run from
        // 0 down to -(Count-1), so 3 mails give minIndex -2. With 0 or 1 mail the range is fixed
        // at -1..0, and InitItem hides the extra slot.
        if (displayList.Count > 1)
        {
            wc.maxIndex = 0;
            wc.minIndex = -displayList.Count + 1;
        }
        else
        {
            wc.minIndex = -1;
            wc.maxIndex = 0;
        }

        wc.WrapContent();
    }

    void OnComposeBtnClicked()
    {
        // Moderators first choose a mail type in a popup; other players go straight to the compose
        // dialog.
        if (PlayerData.inst.moderatorInfo.IsModerator)
            UIManager.inst.OpenPopup("mail/MailTypePopup", null);
        else
            UIManager.inst.OpenDlg("Mail/MailComposeDlg", null, true, true, true);
    }

    void OnBackBtnClicked()
    {
        UIManager.inst.BackToPreDlg();
    }

    void OnMailCategoryChanged(MailCategory mailC)
    {
    }

    public void SwitchType()
    {
        // Closing the editor first drops the selection, whose positions would not match another
        // category's rows.
        HideSubViews(delegate () {

            // Group 2 is the category toggle group. Nothing happens while no toggle in it is
            // active.
            UIToggle toggle = UIToggle.GetActiveToggle(2);
            if (toggle != null)
            {
                if (_toggleToTypeMap.ContainsKey(toggle.name))
                {
                    // Reloads only when no list is shown or the chosen category differs, so
                    // clicking the active tab again keeps the scroll position.
                    if (_currentMailList == null || (_currentMailList != null && _toggleToTypeMap[toggle.name] != _currentMailList.MailCategory))
                    {
                        // Paging state belongs to the old list, so it is reset before the new one
                        // is requested.
                        shouldLoadMore = false;
                        noMoreMail = false;
                        loadMoreSymbol.SetActive(false);
                        loadingTip.gameObject.SetActive(false);
                        controller.SetCurrentList(_toggleToTypeMap[toggle.name]);
                        // Reads _currentMailList right after SetCurrentList, so it relies on that
                        // call having made a list current.
                        pageTabsMonitor.SetCurrentTab((int)(_currentMailList.MailCategory), true);
                        OnMailCategoryChanged(_toggleToTypeMap[toggle.name]);
                    }
                }
            }
        });
    }

    public void SetMailList(MailList list)
    {
        // Passing the list already shown does nothing, keeping its subscriptions and scroll
        // position.
        if (list == _currentMailList)
        {
            return;
        }

        // Undoes any load in progress. The load code disables the scroll view, so here it is
        // re-enabled and pulled back inside its bounds.
        shouldLoadMore = false;
        noMoreMail = false;
        isLoadingMore = false;
        loadMoreSymbol.SetActive(false);
        loadingTip.gameObject.SetActive(false);
        scrollView.enabled = true;
        scrollView.RestrictWithinBounds(true);
        // Unsubscribes from the old list before replacing it, so the old list's events stop
        // reaching this dialog.
        ClearCurrentMailList();

        _currentMailList = list;
        // Rows are filled only when Init calls MailListInitCallBack, not here.
        list.Init(MailListInitCallBack);
    }
    void CheckNoItem()
    {
        // The empty view also shows before any list is set, using the Message category's empty
        // text.
        bool shouldShowNoMail = _currentMailList == null || _currentMailList.LoadedCount == 0;
        if (shouldShowNoMail)
        {
            MailCategory cate = MailCategory.Message;
            if (_currentMailList != null)
            {
                cate = _currentMailList.MailCategory;
            }

            noItem.Show(cate);
        }
        else
        {
            noItem.Hide();
        }
    }

    void MailListInitCallBack()
    {
        if (_currentMailList != null)
        {
            // Subscribing only here means events raised by the list before its Init callback are
            // not handled by this dialog.
            _currentMailList.mailAdded += OnMailAdded;
            _currentMailList.mailRemoved += OnMailRemoved;
            _currentMailList.mailUpdate += OnMailUpdate;
            displayList = _currentMailList.GetMail();
        }

        UpdateMailList();
        UpdateMessageCount();
        CheckNoItem();
    }

    void OnMailAdded(AbstractMailEntry mail, bool fromLoad)
    {
        // During a load, each arriving mail raises its own event. CancelInvoke drops the pending
        // call, so a batch is applied by a single AfterMailAdded call. Any other addition rebuilds
        // the whole view through Refresh.
        if (fromLoad)
        {
            this.CancelInvoke();
            Invoke("AfterMailAdded", 0f);
        }
        else
        {
            Refresh();
        }
    }

    void AfterMailAdded()
    {
        // Unlike Refresh, this keeps the scroll position and the selection, so the user stays
        // where the pull-to-load left them.
        if (_currentMailList != null)
        {
            displayList = _currentMailList.GetMail();
            if (displayList.Count > 1)
            {
                wc.maxIndex = 0;
                wc.minIndex = -displayList.Count + 1;
            }
            else
            {
                wc.minIndex = -1;
                wc.maxIndex = 0;
            }

            wc.WrapContent();
        }

        UpdateMessageCount();
    }

    void OnNewContent()
    {
        Refresh();
    }

    void OnMailRemoved(AbstractMailEntry mail)
    {
        // Refresh rebuilds the rows and clears the selection before the list is asked to load more
        // mail.
        Refresh();
        if (_currentMailList != null)
        {
            _currentMailList.GetMoreMail(null, false, true);
        }
    }

    void OnMailUpdate(AbstractMailEntry mail)
    {
        // An update redraws the existing renders in place without resizing the list.
        foreach (MailListRender i in allMailListRenders)
        {
            i.Refresh();
        }

        UpdateMessageCount();
    }

    void HideSubViews(Action callback)
    {
        // Order matters: the selection must be gone before the callback may switch lists.
        OnHideEditorBtnClicked();
        callback();
    }

    List<AbstractMailEntry> GetSelectedMailEntries()
    {
        List<AbstractMailEntry> enties = new List<AbstractMailEntry>();
        for (int i = 0; i < selectIndex.Count; i++)
        {
            // Positions past the end of displayList are skipped.
            if (selectIndex[i] < displayList.Count)
            {
                enties.Add(displayList[selectIndex[i]]);
            }
        }

        return enties;
    }

    List<AbstractMailEntry> GetBatchGiftMailEntries()
    {
        List<AbstractMailEntry> enties = new List<AbstractMailEntry>();
        for (int i = 0; i < selectIndex.Count; i++)
        {
            if (selectIndex[i] < displayList.Count)
            {
                enties.Add(displayList[selectIndex[i]]);
            }
        }

        return enties;
    }

    List<string> GetSelectedSubjects()
    {
        List<string> subjects = new List<string>();
        for (int i = 0; i < selectIndex.Count; i++)
        {
            subjects.Add(displayList[selectIndex[i]].subject);
        }

        return subjects;
    }

    public void AddSelect(MailListRender select)
    {
        if (!selectIndex.Contains(select.data.realIndex))
        {
            selectIndex.Add(select.data.realIndex);
        }

        UpdateMessageCount();
    }

    public void RemoveSelect(MailListRender select)
    {
        if (selectIndex.Contains(select.data.realIndex))
        {
            selectIndex.Remove(select.data.realIndex);
        }

        UpdateMessageCount();
    }

    void Update()
    {
        // Paging only reacts while the user is dragging, and the tip text is refreshed on every
        // dragging frame.
        bool isDragging = scrollView.isDragging;
        if (isDragging)
        {
            if (noMoreMail)
            {
                loadingTip.text = Utils.XLAT("mail_scroll_no_more");
            }
            else
            {
                loadingTip.text = Utils.XLAT("mail_scroll_load_instruction");
            }

            Bounds b = scrollView.bounds;
            // The constrain offset is how far the content must move to sit back inside the panel.
            // A negative y means the content is dragged past its bottom edge.
            Vector3 constraint = scrollView.panel.CalculateConstrainOffset(b.min, b.max);
            if (!scrollView.canMoveHorizontally) constraint.x = 0f;
            if (!scrollView.canMoveVertically) constraint.y = 0f;

            // More than 200 units past the end arms a load, and up to 200 only shows the tip.
            // Otherwise the tip and spinner hide and the load is disarmed. For example, y = -250
            // arms a load and y = -120 only shows the tip.
            if (constraint.y < -200f)// pull up
            {
                loadingTip.gameObject.SetActive(true);
                shouldLoadMore = true;
            }
            else if (constraint.y < 0f)
            {
                loadingTip.gameObject.SetActive(true);
            }
            else
            {
                loadMoreSymbol.SetActive(false);
                loadingTip.gameObject.SetActive(false);
                shouldLoadMore = false;
            }

            // Allows one load at a time, none after the list ran out, and none without a list.
            if (shouldLoadMore && !isLoadingMore && !noMoreMail && _currentMailList != null)
            {
                shouldLoadMore = false;
                loadMoreSymbol.SetActive(shouldLoadMore);
                isLoadingMore = true;
                loadMoreSymbol.SetActive(true);
                // Count before the load; comparing it afterwards tells whether any mail arrived.
                int currentCount = _currentMailList.LoadedCount;
                // Dragging is frozen while the load is pending; the callback re-enables it.
                scrollView.enabled = false;
                loadingMailCategory = _currentMailList.MailCategory;
                try
                {
                    // The request starts one second later. The coroutine is kept so that
                    // RemoveEvts can stop it when the dialog closes.
                    loadMoreCoroutine = Utils.ExecuteInSecs(1f, delegate ()
                    {
                        _currentMailList.GetMoreMail(delegate ()
                        {
                            try
                            {
                                // If the tab changed while loading, the result belongs to another
                                // list and is ignored.
                                if (loadingMailCategory == _currentMailList.MailCategory)
                                {
                                    isLoadingMore = false;
                                    loadMoreSymbol.SetActive(false);

                                    // For example, 20 mails before and 40 after keeps paging on,
                                    // while 20 before and 20 after marks the list as exhausted and
                                    // shows the no-more tip.
                                    if (_currentMailList.LoadedCount != currentCount)
                                    {
                                        noMoreMail = false;
                                    }
                                    else
                                    {
                                        noMoreMail = true;
                                        loadingTip.text = Utils.XLAT("mail_scroll_no_more");
                                        scrollView.enabled = true;
                                        scrollView.RestrictWithinBounds(true);
                                    }
                                    scrollView.enabled = true;
                                }
                            }
                            catch
                            {

                            }
                        }, false, true);
                    });
                }
                catch
                {

                }
            }

            return;
        }


    }

    void UpdateMailList()
    {
        // Jumps back to the top before rebuilding; this runs after a list finishes Init.
        scrollView.ResetPosition();
        Refresh();
    }

    void UpdateMessageCount()
    {
        foreach (MailTabEntry i in tabList)
        {
            // The Favorite tab gets no unread badge; each other tab shows its own list's unread
            // count.
            if (i.type != MailCategory.Favorite)
            {
                long count = controller.GetMailListOfType(i.type).GetUnreadedCount();
                i.UpdateUI(count);
            }
        }

        controller.UpdateUnReadCount();
    }

    int SortOnMailId(Transform x, Transform y)
    {
        AbstractMailEntry mail1 = x.gameObject.GetComponent<MailListRender>().mail;
        AbstractMailEntry mail2 = y.gameObject.GetComponent<MailListRender>().mail;

        // Orders by descending mailID. For example, ids 10 and 7 give -3, which puts 10 first.
        return -(int)(mail1.mailID - mail2.mailID);
    }

    public void ShowEditor()
    {
        editor.SetActive(true);
        UpdateEditor();
    }

    public void UpdateEditor()
    {
        // The select-all mark shows when the counts match, which includes 0 of 0.
        selectAllIcon.gameObject.SetActive(selectIndex.Count == displayList.Count);
        editorSelectedCoutLabel1.text = string.Format("({0})", selectIndex.Count);
        editorSelectedCoutLabel2.text = string.Format("({0})", selectIndex.Count);
        editorSelectedCoutLabel3.text = string.Format("({0})", selectIndex.Count);
    }

    public void OnHideEditorBtnClicked()
    {
        // Unchecks every render ever bound, not just the visible ones.
        selectIndex.Clear();
        foreach (MailListRender i in allMailListRenders)
        {
            i.Selected = false;
        }

        editor.SetActive(false);
    }

    public void OnReceiveAllBtnClicked()
    {
        // The animation and the batch request both read the selection before SwitchType clears it
        // through HideSubViews. The category is unchanged, so SwitchType does not reload the list.
        ShowRewardAnimation(GetSelectedMailEntries());

        controller.BatchGainAttachments((int)(_currentMailList.MailCategory), GetSelectedMailEntries());
        SwitchType();
        UpdateEditor();
        UpdateMessageCount();
    }

    void ShowRewardAnimation(List<AbstractMailEntry> enties)
    {
        Dictionary<long, int> dicAni = new Dictionary<long, int>();

        for (int i = 0; i < enties.Count; i++)
        {
            Hashtable attachment = enties[i].data["attachment"] as Hashtable;
            // Only entries that can still give their attachment contribute.
            if ((enties[i].CanReceiveAttachment()))
            {
                // The attachment Hashtable is round-tripped through JSON to get a typed
                // RewardData.
                string json = Utils.Object2Json(attachment);

                var reward = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<RewardData>(json);
                List<IconData> lstAniData = new List<IconData>();
                if (reward.item != null)
                {
                    RewardsCollectionAnimator.Instance.Clear();
                    foreach (KeyValuePair<string, int> kpair in reward.item)
                    {
                        long itemId = 0;
                        DB.DatabaseTools.UpdateData(kpair.Key, ref itemId);
                        int count = kpair.Value;

                        // Counts are summed per item across all selected mails. For example, two
                        // mails giving 3 and 2 of one item show a single icon with 5.
                        if (dicAni.ContainsKey(itemId))
                        {
                            dicAni[itemId] += count;
                        }
                        else
                        {
                            dicAni.Add(itemId, count);
                        }
                    }
                }
            }
        }

        List<IconData> lstAni = new List<IconData>();
        if (dicAni.Count > 0)
        {
            // The animator's item list is rebuilt from the merged totals, one entry per item id.
            RewardsCollectionAnimator.Instance.Clear();
            foreach (KeyValuePair<long, int> kp in dicAni)
            {
                ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(kp.Key);
                ItemRewardInfo.Data data = new ItemRewardInfo.Data();
                data.icon = itemInfo.ImagePath;
                data.count = kp.Value;
                RewardsCollectionAnimator.Instance.items.Add(data);
            }
        }

        // Runs even when nothing was collected.
        RewardsCollectionAnimator.Instance.CollectItems(false);
    }

    public void OnSelectAllBtnClicked()
    {
        // Works as a toggle: if anything is unselected it selects every position, otherwise it
        // clears them all.
        if (selectIndex.Count < displayList.Count)
        {
            selectIndex.Clear();
            for (int i = 0; i < displayList.Count; i++)
            {
                selectIndex.Add(i);
            }
        }
        else
        {
            selectIndex.Clear();
        }

        if (_currentMailList != null)
        {
            displayList = _currentMailList.GetMail();
            if (displayList.Count > 1)
            {
                wc.maxIndex = 0;
                wc.minIndex = -displayList.Count + 1;
            }
            else
            {
                wc.minIndex = -1;
                wc.maxIndex = 0;
            }

            // Pushes the new state to every bound render instead of rebuilding the rows.
            foreach (MailListRender i in allMailListRenders)
            {
                i.data.isSelected = selectIndex.Contains(i.data.realIndex);
                i.Refresh();
            }
        }

        UpdateEditor();
    }

    public void OnDeleteBtnClicked()
    {
        // On the Favorite tab, delete removes the favorite mark without asking, then refreshes
        // through OnDeleteFavCallBack. Other tabs ask for confirmation first.
        if (_currentMailList.MailCategory == MailCategory.Favorite)
        {
            controller.MarkFavToMails(GetSelectedMailEntries(), false, (int)(_currentMailList.MailCategory), OnDeleteFavCallBack);
        }
        else
        {
            string confirmMessage = I2.Loc.ScriptLocalization.Get("mail_delete_confirm", true);
            string confirmLabel = I2.Loc.ScriptLocalization.Get("delete_mail_choice_yes", true);
            string rejectLabel = I2.Loc.ScriptLocalization.Get("delete_mail_choice_no", true);
            string title = I2.Loc.ScriptLocalization.Get("id_uppercase_confirm", true);

            // The right button confirms and the left one rejects; rejecting or closing does
            // nothing.
            UIManager.inst.OpenPopup(
                "DoubleButtonPopup",
                new DoubleButtonPopup.Parameter()
                {
                    setType = DoubleButtonPopup.SetType.SetTitle | DoubleButtonPopup.SetType.SetDescription | DoubleButtonPopup.SetType.SetLeftButtonText | DoubleButtonPopup.SetType.SetRightButtonText,
                    title = title,
                    leftButtonText = rejectLabel,
                    leftButtonClickEvent = null,
                    closeButtonCallbackEvent = null,
                    rightButtonText = confirmLabel,
                    rightButtonClickEvent = ConfirmDeleteCallBack,
                    description = confirmMessage
                }
            );
        }
    }

    void ConfirmDeleteCallBack()
    {
        // Runs after confirmation, so it reads the selection as it is at that point.
        controller.DeleteMailList((int)(_currentMailList.MailCategory), GetSelectedMailEntries(), OnMailDeleteCallback);
    }

    void OnDeleteFavCallBack()
    {
        Refresh();
    }

    public void OnMailDeleteCallback(bool notDeleteFully)
    {
        // When some mails were not deleted, a notice is shown and the list reloads only after it
        // is dismissed. Otherwise it reloads at once. Both paths end in Refresh.
        if (notDeleteFully)
        {
            string confirmMessage = Utils.XLAT("mail_delete_attachments_not_deleted_notice");
            string title = Utils.XLAT("embassy_uppercase_notice");
            string confirmLabel = "OKAY";
            MessageBoxWith1Button.Parameter mbp = new MessageBoxWith1Button.Parameter();
            mbp.Title = title;
            mbp.Content = confirmMessage;
            mbp.Okay = confirmLabel;
            mbp.OkayCallback = delegate ()
            {
                if (_currentMailList != null)
                {
                    _currentMailList.GetMoreMail(Refresh, true, true);
                }
            };

            UIManager.inst.OpenPopup(
                "MessageBoxWith1Button",
                mbp
            );
        }
        else
        {
            if (_currentMailList != null)
            {
                _currentMailList.GetMoreMail(Refresh, true, false);
            }
        }
    }

    public void OnMarkAsReadClicked()
    {
        // Same order as claiming: the request reads the selection before SwitchType clears it.
        controller.MarkMailAsRead((int)(_currentMailList.MailCategory), GetSelectedMailEntries(), true, true);
        SwitchType();
        UpdateEditor();
        UpdateMessageCount();
    }

    public void Refresh()
    {
        // Does nothing without a list. Otherwise it reloads displayList, resizes the range, lays
        // out the rows, jumps to the top and clears the selection, since stored positions may no
        // longer match the rows.
        if (_currentMailList != null)
        {
            displayList = _currentMailList.GetMail();
            if (displayList.Count > 1)
            {
                wc.maxIndex = 0;
                wc.minIndex = -displayList.Count + 1;
            }
            else
            {
                wc.minIndex = -1;
                wc.maxIndex = 0;
            }

            wc.SortBasedOnScrollMovement();
            wc.WrapContent();
            scrollView.ResetPosition();
            OnHideEditorBtnClicked();
            UpdateMessageCount();
            CheckNoItem();
        }
    }

    public override void OnCreate(UIControler.UIParameter orgParam)
    {
        base.OnCreate(orgParam);
        InitTopToggoles();

        titleLabel.text = Utils.XLAT("mail_uppercase_title");
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        InitEvts();
        InitUI();

        // The controller is set before SwitchType, which needs it. mailPanel gives the controller
        // a reference back to this dialog.
        controller = PlayerData.inst.mail;
        controller.mailPanel = this;

        _parameter = orgParam as Parameter;
        CheckDefault();
        SwitchType();
    }

    void CheckDefault()
    {
        // Walks the toggles in order: those before the match are cleared, the match starts active,
        // and later ones keep their setting. With no match, all are cleared; without a parameter,
        // none are touched.
        if (_parameter != null)
        {
            for (int i = 0; i < toggles.Length; i++)
            {
                var toggle = toggles[i];
                if (_toggleToTypeMap.ContainsKey(toggle.name) && _toggleToTypeMap[toggle.name] == _parameter.category)
                {
                    toggle.startsActive = true;
                    break;
                }
                else
                {
                    toggle.startsActive = false;
                }
            }
        }
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // Rows may be stale after another dialog covered this one, so the bound renders and badges
        // are redrawn.
        foreach (MailListRender i in allMailListRenders)
        {
            i.Refresh();
        }

        UpdateMessageCount();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        RemoveEvts();
    }

    void ClearCurrentMailList()
    {
        if (_currentMailList != null)
        {
            _currentMailList.mailAdded -= OnMailAdded;
            _currentMailList.mailRemoved -= OnMailRemoved;
            _currentMailList.mailUpdate -= OnMailUpdate;
            _currentMailList = null;
        }

        // Bound renders are hidden so old rows do not show while the new list initializes.
        foreach (MailListRender i in allMailListRenders)
        {
            i.gameObject.SetActive(false);
        }

        scrollView.ResetPosition();
    }
}
