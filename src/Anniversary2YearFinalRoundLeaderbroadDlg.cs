/*
 * Shows a paged final-round leaderboard. Each button-bar tab maps to a slot, and FetchData picks
 * one of four outcomes: a not-started notice, a finished notice, cached rows or a server fetch.
 * OnFetchDataFinish caches the fetched list before UpdateUI fills the table with pooled item rows.
 * Row layout is deferred through the _isDrity flag to Update, which repositions the table and then
 * resets the scroll view. Handlers are attached in OnOpen and removed in OnClose, and _isDestroy
 * stops late callbacks from touching a destroyed dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;

public class Anniversary2YearFinalRoundLeaderbroadDlg : UI.Dialog
{
    public class Parameter : DialogParameter
    {
        public long index = 0;
    }

    public UIScrollView scrollView = null;

    public UITable tabel = null;

	/// <summary>
	/// Set by UpdateUI after rows are added; Update consumes it once, so layout runs on a following
	/// frame.
	/// </summary>
	private bool _isDrity = false;

	private bool _isDestroy = false;

	public UILabel overLabel = null;

    public UILabel emptyLabel = null;
    
	public UILabel tipLabel = null;

	public UILabel noStartGo = null;

    public UIButtonBar bar = null;

    public Anniversary2YearFinalRoundLeaderbroadItem itemSlot = null;

    private long _index = 0;

    /// <summary>
    /// Rows currently taken from the pool; Clear returns each one and empties the list.
    /// </summary>
    private List<Anniversary2YearFinalRoundLeaderbroadItem> totals = new List<Anniversary2YearFinalRoundLeaderbroadItem>();

    private GameObjectPool pool = new GameObjectPool();

    private int _selectedIndex = -1;

    /// <summary>
    /// Rank lists per slot, filled by OnFetchDataFinish; while this dialog lives, a slot with a
    /// non-null list is reused instead of fetched again.
    /// </summary>
    private Dictionary<int , List<MerlinTrialsPayload.RankData>> _dict = new Dictionary<int, List<MerlinTrialsPayload.RankData>>();

	protected void OnDestroy()
	{
		_isDestroy = true;
	}

    public override void OnOpen(UIControler.UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);

        Parameter parameter = orgParam as Parameter;

		tipLabel.text = string.Empty;

        // Passed back to the payload with every leaderboard fetch.
        _index = parameter.index;

        pool.Initialize(itemSlot.gameObject, scrollView.gameObject);

        AddEventHandler();

		// Fills the tip at once instead of waiting up to a second for the first tick.
		OnProcess (0);

        // Done after the pool and handlers are set up, so a selection callback raised here finds
        // them ready.
        bar.SelectedIndex = 0;
    }

    private void AddEventHandler()
    {
		Oscillator.Instance.secondEvent += OnProcess;

        bar.OnSelectedHandler += FetchData;
    }

	/// <summary>
	/// Writes only while the old end time is still ahead; once it passes, the label keeps the last
	/// text written.
	/// </summary>
	private void OnProcess(int time)
	{
		long timeSpace  = Anniversary2YearKingsPayload.Instance.CurrentActivity.oldEndTime 
							- NetServerTime.inst.ServerTimestamp;
		if(timeSpace > 0)
		{
			string textKey = string.Empty;
			if (!Anniversary2YearKingsPayload.Instance.CurrentActivity.IsFinalRound() && !Anniversary2YearKingsPayload.Instance.CurrentActivity.oldTimeChange) {
				textKey = "event_anniversary_championship_time_reset_description";
				GameConfigInfo gameConfig = ConfigManager.inst.DB_GameConfig.GetData("anniversary_champion_end_delay_time_max");

				// Used when the config row is absent. The config value is in seconds, and integer
				// division gives whole hours: 14400 gives 4, and 5400 gives 1.
				int restTime = 4;
				if (gameConfig != null) {
					restTime = gameConfig.ValueInt / 3600;
				}
				tipLabel.text = Utils.XLAT (textKey, new object[]{0, Utils.FormatTime(timeSpace, true, true,true), 1, restTime});
			} else {
				textKey = "event_anniversary_championship_space_finished_description";
				tipLabel.text = Utils.XLAT (textKey, new object[]{1, Utils.FormatTime(timeSpace, true, true,true)});
			}
		}
	}

    private void RemoveEventHandler()
    {
        bar.OnSelectedHandler -= FetchData;

		Oscillator.Instance.secondEvent -= OnProcess;
    }

    public override void OnClose(UIControler.UIParameter orgParam = null)
    {
        base.OnClose(orgParam);

        RemoveEventHandler();
    }

    private void Clear()
    {
        for (int i = 0; i < totals.Count; i++)
        {
            pool.Release(totals[i].gameObject);
        }

        totals.Clear();
    }

    private Anniversary2YearFinalRoundLeaderbroadItem GetItem()
    {
        GameObject item = pool.AddChild(tabel.gameObject);

        Anniversary2YearFinalRoundLeaderbroadItem script = item.GetComponent<Anniversary2YearFinalRoundLeaderbroadItem>();

        Utils.SetActive(item, true);

        totals.Add(script);

        return script;
    }

    private void FetchData(int slot)
    {
        // Tabs are zero-based but slots start at 1, so tab 0 asks for slot 1.
        _selectedIndex = slot + 1;

        // Rows and all three notices are reset first, so each early return below leaves only its
        // own notice visible.
        Clear();
        Utils.SetActive(overLabel.gameObject, false);
		Utils.SetActive(noStartGo.gameObject, false);
        Utils.SetActive(emptyLabel.gameObject, false);
		// While the payload is ready but the final round has not begun, only the not-started
		// notice shows and nothing is fetched.
		if (Anniversary2YearKingsPayload.Instance.IsReady() && 
			!Anniversary2YearKingsPayload.Instance.CurrentActivity.IsFinalRound()) {
			if(noStartGo != null)
			{
				Utils.SetActive(noStartGo.gameObject, true);
			}
			return;
		}

		if (Anniversary2YearKingsPayload.Instance.SlotIsFinish(_selectedIndex))
        {
            Utils.SetActive(overLabel.gameObject, true);
            return;
        }

        if (_dict.ContainsKey(_selectedIndex) && _dict[_selectedIndex] != null)
        {
            UpdateUI();

            return;
        }

        Anniversary2YearKingsPayload.Instance.FetchFinalRoundLeaderBroad(_index, _selectedIndex, OnFetchDataFinish);
    }

    private void OnFetchDataFinish(int slot, List<MerlinTrialsPayload.RankData> list)
    {
		if (_isDestroy) {
			return;
		}

        // A later result for the same slot replaces the cached list.
        if (!_dict.ContainsKey(slot))
        {
            _dict.Add(slot, list);
        }
        else
        {
            _dict[slot] = list;
        }

        // Renders the currently selected slot, which may differ from the slot just received if the
        // tab changed during the request.
        UpdateUI();
    }

    private void Update()
    {
        if (_isDrity)
        {
            _isDrity = false;

            tabel.repositionNow = true;
            // The scroll reset runs 0.01 seconds after the reposition request and checks
            // _isDestroy, since the dialog may be gone by then.
            Utils.ExecuteInSecs(0.01f, () =>
            {
				if (_isDestroy) {
					return;
				}

                scrollView.ResetPosition();
            });
        }
    }

    private void UpdateUI()
    {
		if (_isDestroy) {
			return;
		}

        List<MerlinTrialsPayload.RankData> list = new List<MerlinTrialsPayload.RankData>();
        // A slot with no cached list renders as empty and shows emptyLabel.
        if (_dict.ContainsKey(_selectedIndex))
        {
            list = _dict[_selectedIndex];
        }

        if (emptyLabel != null)
        {
            Utils.SetActive(emptyLabel.gameObject, list.Count == 0);
        }

        for (int i = 0; i < list.Count; i++)
        {
            Anniversary2YearFinalRoundLeaderbroadItem item = GetItem();

            item.SetData(list[i]);
        }

        _isDrity = true;
    }
}
