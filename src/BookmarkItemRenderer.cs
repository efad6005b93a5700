/*
 * Draws one bookmark row: SetData stores the bookmark and a selection callback, unchecks the row
 * and fills in the icon, name, coordinates and share-button state. The row's buttons open the edit
 * popup, open a delete confirmation whose Yes callback sends the delete request, move the map to
 * the coordinate, or share it in chat, limited to once every 30 seconds.
 */
using System;
using System.Collections;
using Logic;
using UI;
using UnityEngine;

/// <summary>
/// 书签单元格
/// </summary>
public class BookmarkItemRenderer : MonoBehaviour
{
	public UIButton BT_shared;
	public UISprite m_TileIcon;
	public UILabel m_TileName;
	public UILabel m_K;
	public UILabel m_X;
	public UILabel m_Y;
	public UIToggle m_Select;

	/// <summary>
	/// 地图数据
	/// </summary>
	private DB.Bookmark m_Bookmark;

	/// <summary>
	/// 回调
	/// </summary>
	private Action m_Callback;

	/// <summary>
	/// 初始化数据
	/// </summary>
	/// <param name="bookmark"></param>
	/// <param name="callback"></param>
	public void SetData(DB.Bookmark bookmark, Action callback)
	{
		m_Bookmark = bookmark;
		m_Callback = callback;
		// Rows are reused from a pool, so every new bookmark starts unchecked.
		m_Select.Set(false);
		UpdateUI();
	}

	public DB.Bookmark Bookmark
	{
		get
		{
			return m_Bookmark;
		}
	}

	public bool Selected
	{
		get
		{
			return m_Select.value;
		}
		set
		{
			m_Select.value = value;
		}
	}

	public void UpdateUI()
	{
		m_TileIcon.spriteName = Utils.GetIconSpriteName(m_Bookmark.type);
		m_TileName.text = m_Bookmark.markName;
		m_K.text = m_Bookmark.coordinate.K.ToString();
		m_X.text = m_Bookmark.coordinate.X.ToString();
		m_Y.text = m_Bookmark.coordinate.Y.ToString();
		// Sharing needs an alliance; an alliance id of 0 disables the share button.
		BT_shared.isEnabled = PlayerData.inst.allianceId == 0 ? false : true;
	}

	/// <summary>
	/// 选中改变
	/// </summary>
	public void OnSelectChanged()
	{
		// The owning list uses this callback to recount the checked rows.
		if (m_Callback != null)
		{
			m_Callback();
		}
	}

	/// <summary>
	/// 点击编辑
	/// </summary>
	public void OnEditClick()
	{
		UIManager.inst.OpenPopup("Bookmark/BookmarkUpdatePopup", new BookmarkUpdatePopup.Parameter()
		{
			bookmark = m_Bookmark
		});
	}

	/// <summary>
	/// 点击删除
	/// </summary>
	public void OnDeleteClick()
	{
		BookmarkDeletePopup.Parameter param = new BookmarkDeletePopup.Parameter();
		param.onYes = () =>
		{
			// Encode runs only when Yes is pressed, so it sends the bookmark's values as they are
			// at that moment. The row disappears later, when the bookmark store raises its remove
			// event.
			Hashtable data = m_Bookmark.Encode();
			data.Add("uid", PlayerData.inst.uid);

			MessageHub.inst.GetPortByAction("Player:deleteBookmark").SendRequest(data, null);
		};
		UIManager.inst.OpenPopup("Bookmark/BookmarkDeletePopup", param);
	}

	/// <summary>
	/// 点击View
	/// </summary>
	public void OnGotoClick()
	{
		// Closes every popup, not just this list, so the map is visible when it moves to the
		// coordinate.
		UIManager.inst.CloseAllPopup();
		PVPSystem.Instance.Map.GotoLocation(m_Bookmark.coordinate);
		PVPSystem.Instance.Map.ShowCircleAt(m_Bookmark.coordinate);
	}
	/// <summary>
	/// 点击分享
	/// </summary>
	public void OnSharedClick()
	{
		// Throttle based on the stored time of the last share. For example, a last share at 1000
		// and a server time of 1031 gives 31 > 30, so sharing is allowed; at 1030 the difference
		// is exactly 30, so the warning is shown.
		if (NetServerTime.inst.ServerTimestamp - PlayerPrefsEx.GetInt("bookmarch_shared_time") > 30)
		{
			// The time is saved before sending, so even a failed send starts a new 30-second wait.
			PlayerPrefsEx.SetInt("bookmarch_shared_time", NetServerTime.inst.ServerTimestamp);
			PlayerPrefsEx.Save();
			ChatMessageManager.SendBookmark(m_Bookmark.coordinate);
			ToastManager.Instance.AddBasicToast("toast_coordinates_shared_success");
		}
		else
		{
			UIManager.inst.toast.Show(Utils.XLAT("toast_share_coordinates_warning"));
		}		
	}
}
