/*
 * Shows a confirm dialog whose title, body and button text come from a Parameter passed to OnShow,
 * and runs optional callbacks when the user confirms or closes. Confirming runs the okay callback
 * first and then the close path. The close callback therefore fires in both cases, just before the
 * popup asks the UI manager to close itself by its ID.
 */
using System;

using UI;

using UnityEngine;

public class CommonConfirmPopup : Popup
{
	private string _title;
	private string _content;
	private string _confirmButtonText;

	private Action _onOkayCallback;
	private Action _onCloseCallback;

	[SerializeField]
	private UILabel panelTitle;
	[SerializeField]
	private UILabel panelContent;
	[SerializeField]
	private UILabel confirmButtonText;

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);

		// If the parameter is not this popup's Parameter type, the fields keep the values left
		// from the previous showing, and UpdateUI displays those again.
		var orgData = orgParam as CommonConfirmPopup.Parameter;
		if (orgData != null)
		{
			_title = orgData.title;
			_content = orgData.content;
			_confirmButtonText = orgData.confirmButtonText;
			_onOkayCallback = orgData.onOkayCallback;
			_onCloseCallback = orgData.onCloseCallback;
		}

		UpdateUI();
	}

	public void OnOkayButtonClicked()
	{
		if (_onOkayCallback != null)
			_onOkayCallback();

        // The close path is reused so that confirming also fires the close callback.
        OnCloseButtonClicked();
	}

	public void OnCloseButtonClicked()
	{
		if (_onCloseCallback != null)
			_onCloseCallback();
		
		UIManager.inst.ClosePopup(ID);
	}

	private void UpdateUI()
	{
		panelTitle.text = _title;
		panelContent.text = _content;
		confirmButtonText.text = _confirmButtonText;
	}

	public class Parameter : PopupParameter
	{
		public string title;
		public string content;
		public string confirmButtonText;
		public Action onOkayCallback;
		public Action onCloseCallback;
	}
}
