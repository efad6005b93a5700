/*
 * HUD button showing progress through the current quest group, and only active while group quests
 * exist. Init subscribes to quest data changes, the one-second oscillator and UI presses. Each
 * tick raises an idle counter and each press resets it; after ten idle ticks it mounts a LinkerHub
 * hint on the progress label and takes it down three seconds later. When the group list empties,
 * it hides itself and unsubscribes. Otherwise Dispose has to be called to unsubscribe.
 */
using System;
using UnityEngine;
using UI;

public class GroupQuestBtn : MonoBehaviour {

    public GameObject tip;
    public UILabel tipLabel; 

    private UILabel redPoint;
    public UILabel progressLabel;
    public GameObject notifiction; 
    /// <summary>
    /// True while a hint cycle is running, so OnProcess cannot start a second one; cleared by
    /// HideHint or when ShowHint backs off.
    /// </summary>
    bool _flag = false;
    bool _isDestroy = false;
    /// <summary>
    /// Oscillator ticks since the last press or hint start; OnProcess compares it against 10.
    /// </summary>
    int _flagTime = 0;
    /// <summary>
    /// Handle of the delayed HideHint call; HideHint acts only while it is non-null.
    /// </summary>
    Coroutine _coroutine;

	void OnDestroy()
	{
		_isDestroy = true;
	}

    public void Init()
    {
        if (DB.DBManager.inst.DB_Quest.GroupQuests.Count > 0)
        {
            gameObject.SetActive(true);
            AddEventHandler();
            ShowTip();
        }else{
			gameObject.SetActive(false);
        }

    }

    public void Dispose()
    {
        RemoveEventHandler();
    }

    void RemoveEventHandler()
    {
        DB.DBManager.inst.DB_Quest.onDataRemoved -= UpdateUI;
        DB.DBManager.inst.DB_Quest.onDataChanged -= UpdateUI;
        Oscillator.Instance.secondEvent -= OnProcess;  
        UICamera.onPress -= OnUserClick;
    }
    void OnUserClick(GameObject go, bool state)
    {
        // Any press anywhere in the UI restarts the idle count, so hints appear only after ten
        // seconds without input.
        _flagTime = 0; 
    }
    void ShowHint()
    {
        // Delayed and event callbacks can arrive after the object is destroyed.
        if (_isDestroy)
            return;
        // Backs off during the tutorial; _flagTime was already reset, so the next try comes ten
        // ticks later.
        if(TutorialManager.Instance.IsRunning)
        {
            _flag = false;
            return;
        }

        if (!LinkerHub.Instance.IsRunning())
        {
            _coroutine = null;
            // Hint lifetime is fixed at three seconds.
            _coroutine = Utils.ExecuteInSecs(3f, HideHint);
            LinkerHub.Instance.MountHint(progressLabel.transform);
        }else
        {
            _flag = false;
        }
    } 

    void HideHint()
    {
        if (_isDestroy)
            return;
        if (_coroutine != null)
        {
            _coroutine = null;
            LinkerHub.Instance.DisposeHint(progressLabel.transform);
            _flag = false;
        }
    }
    void OnProcess(int time)
    {
        _flagTime++;
        // Keeps counting while hidden, but takes down any mounted hint.
        if(!gameObject.activeSelf)
        {
            HideHint();
            return;
        }
        // Example: ten ticks with no press bring _flagTime to 10, so it resets to 0, _flag turns
        // true and ShowHint runs; no new hint can start until _flag is cleared.
        if (_flagTime >= 10 && _flag == false){
            _flag = true;
            _flagTime = 0;
            ShowHint();
        }
    }

    void AddEventHandler() {
        Oscillator.Instance.secondEvent += OnProcess;
        DB.DBManager.inst.DB_Quest.onDataRemoved += UpdateUI;
        DB.DBManager.inst.DB_Quest.onDataChanged += UpdateUI;
        UICamera.onPress += OnUserClick;
    }

    void UpdateUI(long questId) {
        // Removing or changing the last group quest hides the button and detaches every handler,
        // so it stays idle until Init runs again.
        if (DB.DBManager.inst.DB_Quest.GroupQuests.Count == 0)
        {
            gameObject.SetActive(false);
            HideHint();
            if(_coroutine != null)
            {
                Utils.StopCoroutine(_coroutine);
                _coroutine = null;
            }
            RemoveEventHandler();
            return;
        }
        ShowTip();
    }

    public void ShowTip() {
        // The badge shows only when the red-point count is positive; the label text is set either
        // way.
        Utils.SetActive(notifiction, DB.DBManager.inst.DB_Quest.GroupQuestRedPoint() > 0);
        if(redPoint == null)
        {
            redPoint = notifiction.GetComponent<UILabel>();
        }
        redPoint.text = DB.DBManager.inst.DB_Quest.GroupQuestRedPoint() + string.Empty;

		// This plain done/total text stays only when the group list is empty; otherwise it is
		// replaced below.
		progressLabel.text = string.Format ("{0}/{1}",
				DB.DBManager.inst.DB_Quest.GroupQuestCompleteCount (),
				DB.DBManager.inst.DB_Quest.GroupQuests.Count);
		var groupQuestList = DB.DBManager.inst.DB_Quest.GroupQuests;
		if (groupQuestList != null && groupQuestList.Count > 0) {
			// The first quest's group is taken to be the group of the whole list.
			var questInfo = ConfigManager.inst.DB_Quest.GetData (groupQuestList [0].QuestID);
			var groupQuestInfo = ConfigManager.inst.DB_QuestGroup.GetData (questInfo.groupId);
			// For rank II, name X and 3 of 5 done this gives "[II]X([FFD664FF]3[-]/5)", with the
			// done count in the NGUI color FFD664.
			string str = "[{0}]{1}([FFD664FF]{2}[-]/{3})";
			str = string.Format (str,
				groupQuestInfo.RankDesc,
				groupQuestInfo.LocalName, 
				DB.DBManager.inst.DB_Quest.GroupQuestCompleteCount (),
				DB.DBManager.inst.DB_Quest.GroupQuests.Count);

			progressLabel.text = str;
		} else {
			progressLabel.text = string.Empty;
		}
    }

    /// <summary>
    /// A tap on the button opens the chapter's quests.
    /// </summary>
    void OnClick()
    {
        PlayerData.inst.QuestManager.OpenGroupQuest();
    }

    void ShowHand()
    {
    }

    public void ShowTip(QuestData2 quest)
    {
    }

    void HideTip()
    {
        tip.SetActive(false);
    }
}
