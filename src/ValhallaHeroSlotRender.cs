/*
 * Renders one selectable hero entry: its localized name, a built icon and a table of reward icons
 * taken from the hero's display rewards. A parent fills it with FeedData and listens through
 * OnHeroSelectHandler for clicks. It toggles the highlight through Select and must call ClearData
 * to destroy the reward objects this slot created.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;

public class ValhallaHeroSlotRender : MonoBehaviour
{
	private const string REWARD_TYPE = "alliance_hero_reward_types_name";

	public UILabel heroName;
	public UILabel rewards;
	public UITexture heroIcon;
	public UITable table;
	public UIScrollView scrollView;
	public GameObject rewardSlot;
	public GameObject selected;

	public System.Action<ValhallaHeroSlotRender> OnHeroSelectHandler;

	ValhallaAllianceCelebrationMainInfo data;
	private List<ValhallaHeroSummonRewardItemRender> renders = new List<ValhallaHeroSummonRewardItemRender>();

	public ValhallaAllianceCelebrationMainInfo Data {
		get { return data; }
	}

	/// <summary>
	/// Write-only; shows or hides the highlight object.
	/// </summary>
	public bool Select {
		set {
			NGUITools.SetActive (selected, value);
		}
	}

	public void FeedData (ValhallaAllianceCelebrationMainInfo data)
	{
		// Null data is ignored, so the previous hero and UI stay as they were.
		if (data == null)
			return;
		this.data = data;
		UpdateUI ();
	}

	void UpdateUI ()
	{
		heroName.text = ScriptLocalization.Get (data.name, true);
		rewards.text = ScriptLocalization.Get (REWARD_TYPE, true);
		BuilderFactory.Instance.HandyBuild (heroIcon, data.ImagePath, null);
		UpdateRewards ();
	}

	void UpdateRewards ()
	{
		// This method only appends to renders, so ClearData must run before the slot is fed again.
		List<CelebrationDisplayReward> rewardsInfo =  data.DisplayRewardList;
		for (int i = 0; i < rewardsInfo.Count; i++) {
			GameObject go = GameObject.Instantiate (rewardSlot);
			// Direct parenting keeps world values, so local position and scale are reset before
			// the table lays the slots out.
			go.transform.parent = table.transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			go.SetActive (true);
			ValhallaHeroSummonRewardItemRender render = go.GetComponent<ValhallaHeroSummonRewardItemRender> ();
			render.FeedData (rewardsInfo [i].rewardId);
			renders.Add (render);
		}
		table.repositionNow = true;
		scrollView.ResetPosition ();
	}

	public void ClearData ()
	{
		for (int i = 0; i < renders.Count; i++) {
			renders [i].transform.parent = null;
			renders [i].gameObject.SetActive (false);
			Destroy (renders [i].gameObject);
		}
		renders.Clear ();
	}

	public void OnHeroItemCliced ()
	{
		// Passes this slot to the listener so that the parent knows which hero was picked.
		if (OnHeroSelectHandler != null)
			OnHeroSelectHandler (this);
	}
}
