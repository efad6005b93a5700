/*
 * Shows one reinforcement slot in an embassy list: slot number, owner name, portrait and level,
 * troop total, dragon summary and a collapsible per-troop breakdown sorted by tier. Setup reads
 * the march from DB_March, then reads the owner from DB_User and DB_hero by the march owner's uid,
 * and ends by collapsing the details. Button clicks go out through the two public callbacks, so
 * the owning list decides what expanding or sending troops home does.
 */
using System;
using System.Collections.Generic;
using DB;
using UnityEngine;

public class EmbassySlotBar : MonoBehaviour
{
	/// <summary>
	/// Invoked with the march owner's uid, not the march id; the uid is 0 when the march was not
	/// found.
	/// </summary>
	public Action<long> onSendTroopsHomeClick;

	public Action<bool> onExpandMarkClick;

	[Serializable]
	protected class Panel
	{
		public const string STATE_LOCKED_TEXT = "LOCKED WAR SLOT";

		public const string STATE_UNLOCKED_TEXT = "SEND TROOPS";

		public UILabel slotIndex;

		public UILabel playerName;

		public UILabel troopCount;

		public UILabel playerLevel;

		public UITexture playerIcon;

		public UIButton BT_SendTroopsHome;

		public UIButton BT_SlotExpend;

		public TweenRotation TweenRotate_ExpendButton;

		public TweenScale TweenScale_ExpendDetals;

		public TweenScale TweenScale_ExpendDragon;

		public TweenScale TweenScale_ExpandNoDragon;

		public GameObject dragonIcon;

		public GameObject dragonPhantomIcon;

		public UIWidget DetailContainer;

		public UIWidget DetailsTitle;

		public EmbassySlotBarDetail DetailBarOrg;

		public UIWidget DetailBarOrgWidget;

		public DragonUIInfo dragonUIInfo;

		public GameObject noDragonInfo;
	}

	private struct Data
	{
		public int slotIndex;

		public long marchId;

		public long uid;

		public DB.MarchData marchData;
	}

	[SerializeField]
	private Panel panel;

	private Data data;

	/// <summary>
	/// Starts true, so the detailExpended = false at the end of the first Setup is a real change
	/// and plays the collapse tweens.
	/// </summary>
	private bool _detailExpended = true;

	/// <summary>
	/// Row pool that only grows; Setup reuses existing rows and hides the surplus.
	/// </summary>
	private List<EmbassySlotBarDetail> _details = new List<EmbassySlotBarDetail>();

	public bool detailExpended
	{
		get
		{
			return _detailExpended;
		}
		set
		{
			if (value != _detailExpended)
			{
				_detailExpended = value;
				if (_detailExpended)
				{
					panel.TweenScale_ExpendDetals.PlayForward();
					panel.TweenRotate_ExpendButton.PlayForward();
					panel.TweenScale_ExpendDragon.PlayForward();
					panel.TweenScale_ExpandNoDragon.PlayForward();
				}
				else
				{
					panel.TweenScale_ExpendDragon.PlayReverse();
					panel.TweenScale_ExpendDetals.PlayReverse();
					panel.TweenRotate_ExpendButton.PlayReverse();
					panel.TweenScale_ExpandNoDragon.PlayReverse();
				}
			}
		}
	}

	public void Setup(int slotIndex, long marchId)
	{
		data.marchId = marchId;
		data.slotIndex = slotIndex;
		// The index is shown as given, with no one-based shift.
		panel.slotIndex.text = slotIndex.ToString();
		data.marchData = DBManager.inst.DB_March.Get(marchId);
		data.uid = data.marchData != null ? data.marchData.ownerUid : 0L;
		if (data.marchData != null)
		{
			if (panel.dragonUIInfo != null)
			{
				// The dragon panel and the no-dragon panel show opposite states, while the real
				// and phantom dragon icons are each set separately from the march.
				NGUITools.SetActive(panel.dragonUIInfo.gameObject, data.marchData.withDragon);
			}
			NGUITools.SetActive(panel.noDragonInfo, !data.marchData.withDragon);
			NGUITools.SetActive(panel.dragonIcon, data.marchData.HasRealDragon());
			NGUITools.SetActive(panel.dragonPhantomIcon, data.marchData.HasPhantomDragon());
			if (data.marchData.withDragon)
			{
				// The march type picks the tendency name passed to SetDragon: gathering, a group
				// of attack and rally types, monster and boss attacks, and reinforcing each have
				// one, and any other type falls back to attack.
				string tendencyTemp = string.Empty;
				switch (data.marchData.type)
				{
				case DB.MarchData.MarchType.gather:
					tendencyTemp = "gather";
					break;
				case DB.MarchData.MarchType.encamp:
				case DB.MarchData.MarchType.city_attack:
				case DB.MarchData.MarchType.encamp_attack:
				case DB.MarchData.MarchType.gather_attack:
				case DB.MarchData.MarchType.wonder_attack:
				case DB.MarchData.MarchType.rally_attack:
				case DB.MarchData.MarchType.rally:
					tendencyTemp = "attack";
					break;
				case DB.MarchData.MarchType.monster_attack:
				case DB.MarchData.MarchType.world_boss_attack:
					tendencyTemp = "attack_monster";
					break;
				case DB.MarchData.MarchType.reinforce:
					tendencyTemp = "defend";
					break;
				default:
					tendencyTemp = "attack";
					break;
				}
				if (panel.dragonUIInfo != null)
				{
					panel.dragonUIInfo.SetDragonOwnerData(data.marchData.marchId, data.marchData.dragon.phantomEndTime);
					panel.dragonUIInfo.SetDragon(data.marchData.dragonId, tendencyTemp, (int)data.marchData.dragon.tendency, data.marchData.dragon.level, data.marchData.dragon.phantomEndTime);
				}
			}
			if (data.marchData.troopsInfo.troops != null)
			{
				panel.troopCount.text = Utils.ConvertNumberToNormalString(data.marchData.troopsInfo.totalCount);
				// The loop counts one-based from the pool size plus one; with 2 rows and 4 troop
				// types it adds rows 3 and 4 at -3 and -4 row heights, named slot_1003 and
				// slot_1004.
				for (int i = _details.Count + 1; i <= data.marchData.troopsInfo.troops.Count; i++)
				{
					GameObject rowObject = NGUITools.AddChild(panel.DetailContainer.gameObject, panel.DetailBarOrg.gameObject);
					rowObject.transform.localPosition = new Vector3(0f, -i * panel.DetailBarOrgWidget.height);
					rowObject.name = string.Format("slot_{0}", 1000 + i);
					EmbassySlotBarDetail detail = rowObject.GetComponent<EmbassySlotBarDetail>();
					_details.Add(detail);
				}
				int troopTypeCount = 0;
				List<KeyValuePair<Unit_StatisticsInfo, int>> unitCounts = new List<KeyValuePair<Unit_StatisticsInfo, int>>();
				Dictionary<string, Unit> troops = data.marchData.troopsInfo.troops;
				// Only troop keys that have a unit config are collected for display, each paired
				// with its count.
				using (Dictionary<string, Unit>.KeyCollection.Enumerator enumerator = troops.Keys.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Unit_StatisticsInfo unitInfo = ConfigManager.inst.DB_Unit_Statistics.GetData(enumerator.Current);
						if (unitInfo != null)
						{
							unitCounts.Add(new KeyValuePair<Unit_StatisticsInfo, int>(unitInfo, troops[enumerator.Current].Count));
						}
						// troopTypeCount counts every troop key, including keys with no config, so it
						// can be larger than unitCounts.Count.
						troopTypeCount++;
					}
				}
				// Higher tier comes first, and within a tier lower Priority comes first, so tier 3
				// precedes tier 2, and two tier 2 units with priorities 1 and 5 stay in that
				// order.
				unitCounts.Sort((KeyValuePair<Unit_StatisticsInfo, int> a, KeyValuePair<Unit_StatisticsInfo, int> b) => (a.Key.Troop_Tier == b.Key.Troop_Tier) ? (a.Key.Priority.CompareTo(b.Key.Priority)) : b.Key.Troop_Tier.CompareTo(a.Key.Troop_Tier));
				for (int j = 0; j < unitCounts.Count; j++)
				{
					_details[j].Setup(unitCounts[j].Key.ID, unitCounts[j].Value);
					_details[j].gameObject.SetActive(true);
				}
				// Hiding starts at troopTypeCount rather than unitCounts.Count, so rows for
				// unconfigured troops may keep old content.
				for (int k = troopTypeCount; k < _details.Count; k++)
				{
					_details[k].gameObject.SetActive(false);
				}
				// Height grows by 200 per troop key plus 60 once; a title of 40 with three keys
				// gives 700.
				panel.DetailContainer.height = panel.DetailsTitle.height + troopTypeCount * 200 + 60;
				// The scale is set to zero height directly, so the container starts collapsed
				// wherever the tween last left it.
				panel.DetailContainer.transform.localScale = new Vector3(1f, 0f, 1f);
			}
			DB.UserData userData = DBManager.inst.DB_User.Get(data.marchData.ownerUid);
			if (userData != null)
			{
				panel.playerName.text = userData.userName;
				// The portrait is requested from the custom icon loader, and then the lord title
				// decoration is applied on top.
				CustomIconLoader.Instance.requestCustomIcon(panel.playerIcon, userData.PortraitIconPath, userData.Icon, false);
				LordTitlePayload.Instance.ApplyUserAvator(panel.playerIcon, userData.LordTitle, 1);
			}
			DB.HeroData heroData = DBManager.inst.DB_hero.Get(data.marchData.ownerUid);
			if (heroData != null)
			{
				panel.playerLevel.text = heroData.level.ToString();
			}
			// The level label is hidden when the owner has no hero record.
			NGUITools.SetActive(panel.playerLevel.gameObject, heroData != null);
		}
		// Runs even when the march was not found, so the details always end collapsed.
		detailExpended = false;
	}

	public void OnExpandedClick()
	{
		// The setter starts the tweens before the callback runs, and the callback receives the new
		// state.
		detailExpended = !detailExpended;
		if (onExpandMarkClick != null)
		{
			onExpandMarkClick(detailExpended);
		}
	}

	public void OnSendTroopsHomeClick()
	{
		if (onSendTroopsHomeClick != null)
		{
			onSendTroopsHomeClick(data.uid);
		}
	}
}
