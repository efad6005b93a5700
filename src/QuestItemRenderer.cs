/*
 * One row in the quest list: name, icon, progress bar and label, plus a claim or go-to button for
 * the quest id given to SetData. Each UpdateUI subscribes once to quest data changes and to the
 * per-second Oscillator tick, which keep the row and its progress current. Disabling the object or
 * calling Clear drops those subscriptions. Selecting the row swaps backgrounds and reports the
 * quest id through OnQuestItemClickDelegate, and DisplayDetail opens the detail dialog.
 */
using System;
using UnityEngine;
using DB;
using UI;

public class QuestItemRenderer : MonoBehaviour {

	public UILabel questName;
	public UIProgressBar progressBar;
	public UILabel progressLabel;
	public UIButton gotoButton;
	public UIButton claimButton;
	/// <summary>
	/// Guards AddEventHandler so repeated UpdateUI calls subscribe only once; RemoveEventHandler
	/// resets it.
	/// </summary>
	private bool isAdd = false;

	public QuestIconRenderer iconRenderer;

	private bool _selected = false;

	public UISprite normalBg;
	public UISprite selectedBg;

	public Action<long> OnQuestItemClickDelegate;

	private long _questId = -1;

	public bool Selected
	{
		get{ return _selected;}
		set 
		{
			if (_selected != value) {
				_selected = value;
				NGUITools.SetActive(normalBg.gameObject,!_selected);
				NGUITools.SetActive(selectedBg.gameObject,_selected);
				// The delegate fires only when selection changes, so clicking a row that is
				// already selected does nothing.
				if (_selected && OnQuestItemClickDelegate != null){
					OnQuestItemClickDelegate(_questId);
				}
			}
		}
	}

	public long QuestID
	{
		get { return _questId;}
	}
		
	public void SetData(long questID)
	{
		_questId = questID;
		UpdateUI();
	}	

	private void UpdateUI()
    {
		// SetData does not change selection; the backgrounds are redrawn from the current flag.
		NGUITools.SetActive (normalBg.gameObject, !_selected);
		NGUITools.SetActive (selectedBg.gameObject, _selected);
		AddEventHandler ();
		QuestData2 questData = DB.DBManager.inst.DB_Quest.Get (_questId);
        iconRenderer.SetData(_questId);
		questName.text = I2.Loc.ScriptLocalization.Get(questData.Info.Loc_Name, true);
        if (gotoButton != null)
        {
            gotoButton.gameObject.SetActive(false);
        }
		// Completed quests show claim and keep go-to hidden. Otherwise ShowGOTO decides go-to and
		// claim is hidden.
		if (questData.Status ==  (long)QuestStatus.COMPLETED) {
			claimButton.gameObject.SetActive (true);
		} else {
            if (gotoButton != null)
            {
                gotoButton.gameObject.SetActive(this.ShowGOTO());
            }
			claimButton.gameObject.SetActive(false);
		}
		this.RefreshProgressBar ();
	}

	public void OnClickHandler()
	{
		Selected = true;
	}

	private void RefreshProgressBar()
	{
		// -1 is the unset id, so nothing is drawn before SetData.
		if(_questId < 0)
		{
			return;
		}
		QuestData2 quest = DB.DBManager.inst.DB_Quest.Get (_questId);
		if(quest == null)
		{
			return;
		}
		BasePresent presenter = quest.Present;
		if(presenter != null)
		{
			presenter.Refresh();
			progressBar.value = presenter.GetProgressBarValue();
			progressLabel.text = presenter.GetProgressContent();
		}
	}

	/// <summary>
	/// True for a positive link id or the Facebook category, matching the two branches of
	/// OnGoToButtonPress.
	/// </summary>
	private bool ShowGOTO()
	{
		QuestData2 questData = DB.DBManager.inst.DB_Quest.Get (_questId);
		if (questData.Info.LinkHudId > 0) {
			return true;
		}

		if (questData.Info.Category == "goto_facebook") {
			return true;
		}

		return false;
	}

	public void OnGoToButtonPress()
	{
		QuestData2 questData = DB.DBManager.inst.DB_Quest.Get (_questId);
		// A link id takes precedence over the category. The Facebook branch notifies the server
		// and then opens the configured URL.
		if(questData.Info.LinkHudId > 0)
		{
			QuestLinkHUDInfo info = ConfigManager.inst.DB_QuestLinkHud.GetQuestLinkHudInfo(questData.Info.LinkHudId);
			if (info != null) {
				LinkerHub.Instance.Distribute(info.Param);
			}
		}
		else
		{
			if(questData.Info.Category == "goto_facebook")
			{
				RequestManager.inst.SendRequest("Quest:jumpToFacebook", Utils.Hash (
					"quest_id", _questId
				));
				Application.OpenURL(NetApi.inst.FacebookURL);
			}
		}
	}

	public void OnClaimButtonPress()
	{
		PlayerData.inst.QuestManager.ClaimQuest (_questId);
	}

	public void DisplayDetail()
	{
		if (_questId < 0) {
			return;
		}
		UIManager.inst.OpenDlg ("QuestEmpireDetailsDlg", new QuestEmpireDetailsDlg.Parameter (){ questId = _questId}, true, true, true);
	}

	private void Refresh(long questId)
	{
		if(questId == _questId)
		{
			UpdateUI();
		}
	}
		
	private void AddEventHandler()
	{
		if (!isAdd) {
			isAdd = true;
			DBManager.inst.DB_Quest.onDataChanged += Refresh;
			DBManager.inst.DB_Quest.onDataUpdated += Refresh;
			Oscillator.Instance.secondEvent += UpdateProgressBar;
		}
	}

	private void UpdateProgressBar(int second)
	{
		RefreshProgressBar ();
	}

	private void RemoveEventHandler()
	{
		DBManager.inst.DB_Quest.onDataChanged -= Refresh;
		DBManager.inst.DB_Quest.onDataUpdated -= Refresh;
		if (Oscillator.IsAvailable) {
			Oscillator.Instance.secondEvent -= UpdateProgressBar;
		}
		isAdd = false;
	}

	void OnDisable()
	{
		// Runs only when the engine is available. It also drops the click delegate, so the owner
		// must set it again after the object is re-enabled.
		if (GameEngine.IsAvailable) {
			this.RemoveEventHandler ();
			this.OnQuestItemClickDelegate = null;
		}
	}
		
	public void Clear()
	{
		RemoveEventHandler ();
	}
}
