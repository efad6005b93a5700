/*
 * Popup for editing an existing bookmark's name and category. OnShow takes the bookmark from its
 * Parameter and uses GetIndex to turn its stored type into a toggle index. UpdateUI then shows the
 * coordinates and name and checks that toggle. On Update, the new name and type are written into
 * the bookmark object that was passed in, which is then encoded and sent, and the popup closes
 * without waiting for the reply.
 */
using System.Collections;
using Logic;
using UI;
using UnityEngine;

/// <summary>
/// 修改书签弹窗
/// </summary>
public class BookmarkUpdatePopup : Popup
{
	/// <summary>
	/// 界面参数
	/// </summary>
	public class Parameter : Popup.PopupParameter
	{
		public DB.Bookmark bookmark;	// 书签
	}

	public UILabel m_K;
	public UILabel m_X;
	public UILabel m_Y;
	public UIToggle[] m_Toggles;
	public UIInput m_Input;

	/// <summary>
	/// 当前书签
	/// </summary>
	private DB.Bookmark m_Bookmark;

	/// <summary>
	/// 当前选中下标
	/// </summary>
	private int m_SelectedIndex = -1;

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);

		Parameter param = orgParam as Parameter;
		m_Bookmark = param.bookmark;

		// Starting from the current type means that pressing Update without touching a toggle
		// keeps the type.
		m_SelectedIndex = GetIndex(m_Bookmark.type);
		UpdateUI();
	}

	public void UpdateUI()
	{
		m_K.text = m_Bookmark.coordinate.K.ToString();
		m_X.text = m_Bookmark.coordinate.X.ToString();
		m_Y.text = m_Bookmark.coordinate.Y.ToString();
		m_Input.value = m_Bookmark.markName;
		// An unknown stored type checks the first toggle, because GetIndex returns 0 for it.
		m_Toggles[GetIndex(m_Bookmark.type)].Set(true);
	}

	public void OnClosePressed()
	{
		UIManager.inst.ClosePopup(ID);
	}

	public void OnToggleChanged()
	{
		m_SelectedIndex = GetSelectedIndex();
	}

	public void OnUpdatePressed()
	{
		// The edit changes the shared bookmark object in place before the server answers, so the
		// list row that opened this popup already holds the new values.
		m_Bookmark.markName = m_Input.value;
		m_Bookmark.type = GetBookmarkType();
		Hashtable data = m_Bookmark.Encode();
		data.Add("uid", PlayerData.inst.uid);

		MessageHub.inst.GetPortByAction("Player:modifyBookmark").SendRequest(data, (result, orgData) =>
		{
		    ToastManager.Instance.AddBasicToast("toast_bookmark_success");
		});

		OnClosePressed();
	}

	/// <summary>
	/// 获取选中的下标
	/// </summary>
	/// <returns></returns>
	private int GetSelectedIndex()
	{
		for (int i = 0; i < m_Toggles.Length; ++i)
		{
			if (m_Toggles[i].value)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// 获取标签类型
	/// </summary>
	/// <returns></returns>
	private int GetBookmarkType()
	{
		// -1 and any index above 2 fall back to location.
		switch (m_SelectedIndex)
		{
			case 0:
				return (int)BookmarkType.location;
			case 1:
				return (int)BookmarkType.fav;
			case 2:
				return (int)BookmarkType.camp;
			default:
				return (int)BookmarkType.location;
		}
	}

	/// <summary>
	/// 获取下标
	/// </summary>
	/// <param name="type"></param>
	/// <returns></returns>
	private int GetIndex(long type)
	{
		// Unknown types map to index 0, the location toggle.
		switch (type)
		{
			case (long)BookmarkType.location:
				return 0;
			case (long)BookmarkType.fav:
				return 1;
			case (long)BookmarkType.camp:
				return 2;
			default:
				return 0;
		}
	}
}
