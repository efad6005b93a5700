/*
 * Panel for an unfinished quest group. It sets the description from the first quest's group name
 * key and rebuilds one GroupQuestRender row per group quest. The title reads "<title>
 * (done/total)", for example " (2/5)" after the localized title, and the grid is repositioned
 * after a short delay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GroupQuestUncomplete : MonoBehaviour {

	public UILabel title;
	public UIGrid grid;
	public GroupQuestRender template;
	public UIScrollView scrollView;
	public UILabel descriptionLabel;

	public void UpdateUI(){
		// Precondition: the list must hold at least one quest, because quests[0] is read without a
		// count check.
		List<QuestData2> quests = DB.DBManager.inst.DB_Quest.GroupQuests;

		QuestInfo questInfo = ConfigManager.inst.DB_Quest.GetData (quests[0].QuestID);
		QuestGroupInfo questGroupInfo = ConfigManager.inst.DB_QuestGroup.GetData (questInfo.groupId);
		descriptionLabel.text = Utils.XLAT(questGroupInfo.loc_name_id);

		// Old rows are removed and the scroll reset before the new rows are added.
		ClearGrid();
		scrollView.ResetPosition();
		for (int i = 0; i < quests.Count; i++) {
			GameObject instance = NGUITools.AddChild( grid.gameObject ,template.gameObject);
			instance.SetActive( true );
			GroupQuestRender render  = instance.GetComponent<GroupQuestRender>();
			render.UpdateUI( quests[i] );
		}

		title.text = string.Format(Utils.XLAT( "advanced_tutorial_uppercase_title" ) 
			+ " ({0}/{1})",
			DB.DBManager.inst.DB_Quest.GroupQuestCompleteCount(),
			DB.DBManager.inst.DB_Quest.GroupQuests.Count
		);

		Utils.ExecuteInSecs (0.01f, ()=>{
			grid.Reposition();
		});
	}

	void ClearGrid()
	{
		UIUtils.CleanGrid( grid );
	}
}
