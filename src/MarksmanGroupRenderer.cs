/*
 * One selectable group entry. SetData stores a group info and shows its name, and the caller
 * toggles the arrow and picked sprites. A click passes the stored group to whoever set
 * OnGroupNormalClick.
 */
using System;

using UnityEngine;

public class MarksmanGroupRenderer : MonoBehaviour
{
	[SerializeField]
	UILabel _labelGroupName;
	[SerializeField]
	UISprite _spriteArrow;
	[SerializeField]
	UISprite _spritePicked;

	LuckyArcherGroupInfo _groupInfo;

	public Action<LuckyArcherGroupInfo> OnGroupNormalClick;

	public LuckyArcherGroupInfo GroupInfo
	{
		get { return _groupInfo; }
	}

	public void SetData(LuckyArcherGroupInfo groupInfo)
	{
		_groupInfo = groupInfo;
		UpdateUI();
	}

	public void ShowArrow(bool show)
	{
		NGUITools.SetActive(_spriteArrow.gameObject, show);
	}

	public void ShowPickedStatus(bool show)
	{
		// The picked sprite may be unassigned, in which case this call does nothing.
		if(_spritePicked)
			NGUITools.SetActive(_spritePicked.gameObject, show);
	}

	public void OnGroupClick()
	{
		if(OnGroupNormalClick != null)
			OnGroupNormalClick(_groupInfo);
	}

	private void UpdateUI()
	{
		// With null group info, the label keeps its old text.
		if(_groupInfo == null)
			return;

		_labelGroupName.text = _groupInfo.GroupName;
	}
}
