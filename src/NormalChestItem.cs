/*
 * Drives one chest slot in a reward track. Each display state (ShowLock, ShowClaim, ShowFinish)
 * sets which box sprite and glow effect show and whether claiming is allowed. A click opens
 * NormalChestRewardManifestPopup with the stored reward data. The popup's close and claim
 * callbacks come back through this item, which forwards them to onShowManifestHandler and
 * onClaimHandler so the owner can react.
 */
using UnityEngine;
using System;
using UI;
public class NormalChestItem : MonoBehaviour{
	public UI2DSprite openBox;
	public UI2DSprite closeBox;
	public GameObject effect;
	public UILabel label;
	/// <summary>
	/// Receives true when the manifest popup opens and false when it closes.
	/// </summary>
	public Action<bool> onShowManifestHandler;
	/// <summary>
	/// Called with (Index, RewardIndex) after the player claims in the popup.
	/// </summary>
	public Action<int,int> onClaimHandler;
	public int Index{ get; set; }
	public int RewardIndex{ get; set; }
	private bool _canClaim = false;
	/// <summary>
	/// Set only by ShowLock; it makes the popup show how many points are still needed.
	/// </summary>
	private bool _showTip = false;
	public void ShowLock(){
		NGUITools.SetActive(effect,false);
		isVisable = false;
		NGUITools.SetActive(closeBox.gameObject,true);
		GreyUtility.Grey(this.gameObject);
		closeBox.color = new Color(0,0,1f,1f);
		_showTip = true;
		_canClaim = false;
	}

	public void ShowClaim(){
		NGUITools.SetActive(effect,false);
		NGUITools.SetActive(closeBox.gameObject,false);
		isVisable = false;
		NGUITools.SetActive(openBox.gameObject,true);
		_canClaim = false;
	}

	public void ShowFinish(){
		NGUITools.SetActive(closeBox.gameObject,true);
		NGUITools.SetActive(effect,true);
		isVisable = true;
		GreyUtility.Normal(this.gameObject);
		closeBox.color = Color.white;
		_canClaim = true;
	}


	private NormalChestRewardManifestPopup.ChestRewardData _data;
	public void SetData(NormalChestRewardManifestPopup.ChestRewardData data){
		_data = data;
	}

	public void SetTarget(long score){
		if (label != null) {
			label.text = score.ToString ();
		}
	}
	/// <summary>
	/// Remembers whether the current state wants the glow effect, so ResetEffect can bring it back
	/// after HideEffect or a click turned it off.
	/// </summary>
	private bool isVisable;
	public void ResetEffect(){
		NGUITools.SetActive(effect,isVisable);
	}
	
	public void HideEffect(){
		NGUITools.SetActive(effect,false);
	}
	

	void OnClaimPopupHandler(){
		if (onClaimHandler != null) {
			onClaimHandler(Index,RewardIndex);
		}
	}

	void onCloseHandler(){
		if (onShowManifestHandler != null) {
			onShowManifestHandler(false);
		}
	}
	void onShowHandler(){
		if (onShowManifestHandler!=null) {
			onShowManifestHandler(true);
		}
	}
	public void OnClickHandler(){
		// Without reward data no popup opens.
		if (_data!=null) {
			NGUITools.SetActive(effect,false);
			onShowHandler();
			NormalChestRewardManifestPopup.Parameter p = new NormalChestRewardManifestPopup.Parameter ();
			p.canClaim = _canClaim;
			p.rewardData = _data;
			p.title = Utils.XLAT("event_prestige_activation_name");
			if (_showTip) {
				// The tip's second argument is the label text set by SetTarget, which is the
				// target score.
				p.tip = Utils.XLAT("event_returned_points_needed_description",new object[] {"0",label.text});
	
			}
			p.onCloseHandler = onCloseHandler;
			p.onClaimHandler = OnClaimPopupHandler;
			UIManager.inst.OpenPopup ("NormalChestRewardManifestPopup",p);
		}
	}
}
