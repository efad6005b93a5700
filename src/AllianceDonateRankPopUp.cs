/*
 * Shows a ranked list of alliance donation entries fetched from the server, along with a countdown
 * that ticks down every second. Opening the popup or switching tabs on the button bar sends an
 * "Alliance:getRank" request. Its callback decodes the "rank" array into totals and numbers the
 * entries in arrival order. Refresh then rebuilds the visible cards through UpdateUI and
 * GenerateCard. Cards move between a reuse stack and the shown list, so ClearItem runs before
 * every rebuild to park the previous cards. The bar handler and the Oscillator second tick are
 * hooked in OnShow and unhooked in OnHide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;
using I2.Loc;

public class AllianceDonateRankPopUp : Popup
{
    private const int DAY_SECOND = 24 * 60 * 60;
    public GameObject rankItemTemplate;
    public UIWrapContent container;
    public UITable tableContainer;
    public UIScrollView scrollView;
    public GameObject refreshContent;
    public UILabel remainTime;
    public UIButtonBar bar;
    /// <summary>
    /// Seconds left on the countdown. It is set from the server's "countdown" field and lowered by
    /// one on each Oscillator tick, and it keeps its previous value when that field is missing or
    /// does not parse as an integer.
    /// </summary>
    private int time = 0;

    /// <summary>
    /// Inactive cards waiting for reuse: ClearItem pushes onto this stack, and GetItem pops from it
    /// before cloning the template.
    /// </summary>
    private Stack<AllianceDonateRankItem> pools = new Stack<AllianceDonateRankItem>();
    /// <summary>
    /// Decoded rows of the tab currently requested, which Refresh sorts by Rank.
    /// </summary>
    private List<AllianceDonateRankItemData> totals = new List<AllianceDonateRankItemData>();
    /// <summary>
    /// Cards currently parented under tableContainer; a card is held either here or in pools, never
    /// in both at once.
    /// </summary>
    private List<AllianceDonateRankItem> items = new List<AllianceDonateRankItem>();
    public UILabel title;
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        ToLoadData();
        // The bar handler is attached only after ToLoadData, so the SelectedIndex assignment made
        // during this first load cannot reach OnButtonBarClickHandler.
        AddEventHandler();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        Clear();
        RemoveEventHandler();
    }

    private void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += Process;
        bar.OnSelectedHandler += OnButtonBarClickHandler;
    }

    private void RemoveEventHandler()
    {
        bar.OnSelectedHandler -= OnButtonBarClickHandler;
        // Instance is only touched when Oscillator reports itself available; the bar handler is
        // removed unconditionally.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= Process;
        }
    }

    private void CreateFakeData()
    {
        totals.Clear();
        for (int i = 0; i < 10; i++)
        {
            AllianceDonateRankItemData data = new AllianceDonateRankItemData();
            data.Rank = i + 1;
            data.Name = "Test" + i;
            data.Alliance_EXP = i;
            data.Donation = i;
            data.Honor = i;
            totals.Add(data);
        }
    }

    private void InitItem(GameObject go, int wrapIndex, int realIndex)
    {
        realIndex = Mathf.Abs(realIndex);
        AllianceDonateRankItem item = go.GetComponent<AllianceDonateRankItem>();
        AllianceDonateRankItemData data = null;
        if (totals.Count > realIndex)
        {
            data = totals[realIndex];
        }

        if(data !=  null)
        {
            item.SetData(data, realIndex);
        }
    }

    private void Clear()
    {
        container.gameObject.SetActive(false);
        ClearItem();
    }

    /// <summary>
    /// index selects the tab, 0 being the default. Clearing first hides the previous tab's cards
    /// while the request is pending, and SelectedIndex is stored here because UpdateUI and Process
    /// read it to pick the countdown format and decide whether refreshContent is visible.
    /// </summary>
    public void ToLoadData(int index = 0)
    {
        Clear();
        Hashtable param = new Hashtable();
        param.Add("uid", PlayerData.inst.uid);
        param.Add("index", index);
        RequestManager.inst.SendRequest("Alliance:getRank", param, LoadDataCallBack, true);
        bar.SelectedIndex = index;
    }

    private void Refresh()
    {
        // Ranks come from list positions in LoadDataCallBack and are therefore unique, so sorting
        // by Rank keeps the order the server sent.
        totals.Sort(CompareItem);
        // An empty list skips UpdateUI, leaving the title and countdown text unchanged and the
        // cards hidden as ToLoadData left them.
        if (totals.Count > 0)
        {
            UpdateUI();
        }
    }

    /// <summary>
    /// On failure, a result that is not a Hashtable, or a missing or non-list "rank", totals stays
    /// as ToLoadData cleared it and nothing is redrawn.
    /// </summary>
    private void LoadDataCallBack(bool success, object result)
    {
        if (success)
        {
            Hashtable ht = result as Hashtable;
            if (ht != null)
            {
                if (ht.ContainsKey("countdown"))
                {
                    string t = ht["countdown"].ToString();
                    int remainTime = 0;
                    if (int.TryParse(t, out remainTime))
                    {
                        time = remainTime;
                    }
                }

                if (ht.ContainsKey("rank"))
                {
                    ArrayList rankList = ht["rank"] as ArrayList;
                    if (rankList != null)
                    {
                        totals.Clear();
                        for (int i = 0; i < rankList.Count; i++)
                        {
                            object itemData = rankList[i];
                            AllianceDonateRankItemData data = new AllianceDonateRankItemData();
                            data.Decode(itemData);
                            // Rank is assigned after Decode, so it always follows the array
                            // position: the third entry gets rank 3.
                            data.Rank = i + 1;
                            totals.Add(data);
                        }
                        Refresh();
                    }
                }
            }
        }
    }

    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup(ID);
    }

    int CompareItem(AllianceDonateRankItemData itemA, AllianceDonateRankItemData itemB)
    {
        return itemA.Rank.CompareTo(itemB.Rank);
    }

    private void UpdateUI()
    {
        title.text = ScriptLocalization.Get("alliance_knowledge_donation_rankings_title", true);
        // The scroll view is switched off while the cards are generated and back on before the
        // table is laid out and scrolled back to its start.
        scrollView.gameObject.SetActive(false);
        // The refreshContent area is hidden only on the third tab (index 2).
        NGUITools.SetActive(refreshContent, bar.SelectedIndex != 2);
        // The flag passed to FormatTime is true for every tab after the first; Process uses the
        // same expression so the per-second text matches.
        remainTime.text = Utils.FormatTime(time, bar.SelectedIndex > 0, false, true);
        GenerateCard();
        scrollView.gameObject.SetActive(true);
        tableContainer.repositionNow = true;
        tableContainer.Reposition();
        scrollView.ResetPosition();
    }

    private void GenerateCard()
    {
        ClearItem();
        for (int i = 0; i < totals.Count; i++)
        {
            AllianceDonateRankItem rankCard = GetItem();
            rankCard.transform.parent = tableContainer.transform;
            // The rank shown is the position plus one, which equals data.Rank once Refresh has
            // sorted the list.
            rankCard.SetData(totals[i], i + 1);
            NGUITools.SetActive(rankCard.gameObject, true);
            items.Add(rankCard);
        }
        // Dragging is allowed only from six cards upward: 5 rows cannot be dragged, 6 can.
        scrollView.disableDragIfFits = totals.Count < 6;
    }

    private void Process(int timed)
    {
        // Called once per second by Oscillator; the countdown is lowered locally rather than
        // fetched again.
        time--;
        remainTime.text = Utils.FormatTime(time, bar.SelectedIndex > 0, false, true);
    }

    private void OnButtonBarClickHandler(int index)
    {
        ToLoadData(index);
    }

    AllianceDonateRankItem GetItem()
    {
        if (pools.Count > 0)
        {
            return pools.Pop();
        }
        else
        {
            // A fresh clone of rankItemTemplate; GenerateCard sets its parent and activates it.
            GameObject go = Utils.DuplicateGOB(rankItemTemplate.gameObject);
            AllianceDonateRankItem item = go.GetComponent<AllianceDonateRankItem>();
            return item;
        }
    }

    void ClearItem()
    {
        for (int i = 0; i < items.Count; i++)
        {
            AllianceDonateRankItem item = items[i];
            item.Clear();
            NGUITools.SetActive(item.gameObject, false);
            // Reparenting to the popup takes the card out of tableContainer, so the next
            // Reposition does not lay it out.
            item.transform.parent = this.transform;
            pools.Push(item);
        }
        items.Clear();
    }
}
