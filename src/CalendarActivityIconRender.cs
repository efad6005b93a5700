/*
 * Calendar cell icon. FeedData keeps the item data and loads its flag and activity icons, and a
 * click opens the activity's details, with peakedness battles using their calendar-specific view.
 */
using UnityEngine;

public class CalendarActivityIconRender : MonoBehaviour
{
	const string ICON_PATH = "Texture/Events/";
	public UITexture iconFlag;
	public UITexture iconActivity;
	ActivityCalendarItemData data;

	public void FeedData(ActivityCalendarItemData data)
	{
		this.data = data;
		// Items without UI data show no icons and ignore clicks.
		if (data.activityUIData != null) 
		{
			BuilderFactory.Instance.HandyBuild (iconFlag,ICON_PATH + data.iconName);
			BuilderFactory.Instance.HandyBuild (iconActivity,data.activityUIData.IconPath);
		}
	}


	public void OnIconClicked()
	{
		if (data.activityUIData != null) 
		{
			if (data.activityUIData is PeakednessBattleUIData) {
				PeakednessBattleUIData peakednessBattleUIData = data.activityUIData as PeakednessBattleUIData;
				peakednessBattleUIData.DisplayCalendarAcitivityDetail ();
			} else {
				data.activityUIData.DisplayActivityDetail ();
			}
		}
	}

}
