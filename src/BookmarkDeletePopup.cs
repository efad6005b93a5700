/*
 * Asks the player to confirm a deletion. The popup keeps the callbacks from its Parameter.
 * Pressing Yes or No first closes the popup, then calls the matching callback if one was given.
 */
using UI;

/// <summary>
/// 删除书签弹窗
/// </summary>
public class BookmarkDeletePopup : Popup
{
	public delegate void OnYesCallback();

	public delegate void OnNoCallback();

	/// <summary>
	/// 界面参数
	/// </summary>
	public class Parameter : PopupParameter
	{
		public OnYesCallback onYes;
		public OnNoCallback onNo;
	}

	/// <summary>
	/// 界面参数
	/// </summary>
	private Parameter m_Parameter;

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);

		m_Parameter = orgParam as Parameter;
	}

	public void OnClosePressed()
	{
		UIManager.inst.ClosePopup(ID);
	}

	public void OnYesPressed()
	{
		OnClosePressed();

		if (m_Parameter.onYes != null)
		{
			m_Parameter.onYes();
		}
	}

	public void OnNoPressed()
	{
		OnClosePressed();

		if (m_Parameter.onNo != null)
		{
			m_Parameter.onNo();
		}
	}
}
