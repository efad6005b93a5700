/*
 * Shows the anniversary purchase panel: frame and props textures, the props amount, a localized
 * countdown, and a free-props marker. Show subscribes to the per-second Oscillator event so
 * RefreshUI reruns each tick, and Hide (also called from OnDisable) unsubscribes. Clicking the
 * props requests server data first and opens the popup only on success.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;
using I2.Loc;

public class AnniversaryIapView : MonoBehaviour
{
	[SerializeField]
	private UITexture _textureFrame;
	[SerializeField]
	private UITexture _textureProps;
	[SerializeField]
	private UILabel _labelPropsAmount;
	[SerializeField]
	private UILabel _labelRemained;
	[SerializeField]
	private GameObject _objHasFreeProps;

	private Dictionary<string, string> _timeParam = new Dictionary<string, string>();

	public void Show()
	{
		NGUITools.SetActive(gameObject, true);
		BuilderFactory.Instance.HandyBuild(_textureFrame, "Texture/STATIC_TEXTURE/bg_annv_package", null, true, true, string.Empty);
		BuilderFactory.Instance.HandyBuild(_textureProps, AnniversaryIapPayload.Instance.PropsImagePath, null, true, false, string.Empty);
		// Removing before adding keeps a single subscription when Show is called repeatedly.
		Oscillator.Instance.secondEvent -= OnSecondEvent;
		Oscillator.Instance.secondEvent += OnSecondEvent;

		RefreshUI();
	}

	public void Hide()
	{
		NGUITools.SetActive(gameObject, false);
		if (Oscillator.IsAvailable)
		{
			Oscillator.Instance.secondEvent -= OnSecondEvent;
		}
	}

	public void OnPropsClicked()
	{
		AnniversaryIapPayload.Instance.RequestServerData(delegate(bool ret, object data)
		                                                 {
			if (ret)
			{
				UIManager.inst.OpenPopup("Anniversary/AnniversaryIapPropsPopup", null);
			}
		});
	}

	public void OnJoinEventClicked()
	{
	}

	void OnDisable()
	{
		Hide();
	}

	private void OnSecondEvent(int time)
	{
		RefreshUI();
	}

	private void RefreshUI()
	{
		_labelPropsAmount.text = Utils.FormatThousands(AnniversaryIapPayload.Instance.PropsAmount.ToString());
		_timeParam.Clear();
		// The countdown fills placeholder key "0" of the localized text; the dictionary is cleared
		// each tick, so Add never meets a duplicate key.
		_timeParam.Add("0", Utils.FormatTime(AnniversaryIapPayload.Instance.EndTime - NetServerTime.inst.ServerTimestamp, true, false, true));
		_labelRemained.text = ScriptLocalization.GetWithPara("id_finishes_in", _timeParam, true);
		NGUITools.SetActive(_objHasFreeProps, AnniversaryIapPayload.Instance.AnnvIapData.CanReceivePropsNum > 0);
	}
}
