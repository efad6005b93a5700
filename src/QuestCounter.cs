/*
 * Shows the number of completed quests in a label and hides the container when that number is
 * zero. The count is read on enable once the engine is available. On the first frame the engine
 * reports ready, Update subscribes to the completed-count event, and after that the event pushes
 * keep the label current.
 */
using UnityEngine;
using I2.Loc;
using DB;

public class QuestCounter : MonoBehaviour {
	public UILabel questName;
	public GameObject container;
	int count = 0;

	bool isInit = false;

	void OnEnable()
	{
		if (GameEngine.IsAvailable) {
			count = PlayerData.inst.QuestManager.GetCompleteQuestsNumber ();
			UpdateUI();
		}
	}

	private void OnRecommendChangedHandler(int count)
	{
		this.count = count;
		UpdateUI ();
	}

	void Update()
	{
		if (!isInit) {
			if(GameEngine.IsReady())
			{
				AddEventHandler();
				count = PlayerData.inst.QuestManager.GetCompleteQuestsNumber ();
				UpdateUI();
			}
		}
	}

	private void AddEventHandler()
	{
		isInit = true;
		PlayerData.inst.QuestManager.OnQuestCompletedCountChanged += OnRecommendChangedHandler;
	}

	private void OnDataChanged(long internalId)
	{
		if (GameEngine.IsReady()) {
			count = PlayerData.inst.QuestManager.GetCompleteQuestsNumber ();
			UpdateUI();	
		}
	}
	
	private void RemoveEventHandler()
	{
		PlayerData.inst.QuestManager.OnQuestCompletedCountChanged -= OnRecommendChangedHandler;
	}

	public void Dispose()
	{
		RemoveEventHandler ();
	}

	void OnDestroy()
	{
		// Unsubscribes only if the subscription was made and the engine still exists at teardown.
		if (isInit && GameEngine.IsAvailable) {
			RemoveEventHandler ();
		}
	}

	private void UpdateUI()
	{
		container.gameObject.SetActive (count > 0);
		questName.text = count + string.Empty;
	}
}
