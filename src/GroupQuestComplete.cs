/*
 * Panel for a finished quest group. It reads the group rewards from the first quest, clears the
 * grid and adds one reward render per reward. It then sets the localized title and description,
 * and repositions the grid after a short delay so the new children are laid out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GroupQuestComplete : MonoBehaviour {

	public UILabel title;
	public UIGrid grid;
	public GroupQuestRewardRender template;
	public UIScrollView scrollView;
    public UILabel descriptionLabel;

	public void UpdateUI(){
		List<QuestData2> quests = DB.DBManager.inst.DB_Quest.GroupQuests;
		// With no group quests the previous content is left as it was.
		if (quests.Count < 1)
			return;

		List<QuestReward> rewards = QuestGroupReward.CreateReward (quests[0].QuestID);

		ClearGrid();
		scrollView.ResetPosition();
		for (int i = 0; i < rewards.Count; i++) {
			GameObject instance = NGUITools.AddChild( grid.gameObject ,template.gameObject);
			instance.SetActive( true );
			GroupQuestRewardRender render  = instance.GetComponent<GroupQuestRewardRender>();
			render.UpdateUI( rewards[i] );
		}

		title.text =Utils.XLAT( "advanced_tutorial_uppercase_title" );
        descriptionLabel.text = Utils.XLAT("advanced_tutorial_complete_description");

		// Reposition is deferred so the freshly added children are counted in the layout.
		Utils.ExecuteInSecs (0.01f, ()=>{
			grid.Reposition();
		});
	}

	void ClearGrid()
	{
		UIUtils.CleanGrid( grid );
	}
}
