/*
 * Shows a countdown bar, the remaining time and an icon for a king skill active on a city tile.
 * SetTileData redraws only when given a different tile, and while the part is enabled a
 * once-per-second Oscillator tick redraws it too. Disabling clears the icon and destroys the
 * sprites this part created.
 */
using DB;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PVPKingSkillBannerPart : MonoBehaviour
{
	[SerializeField]
	protected GameObject m_RootNode;

	[SerializeField]
	protected UISpriteMeshProgressBar m_Slider;

	[SerializeField]
	protected TextMesh m_LeftTime;

	[SerializeField]
	protected SpriteRenderer m_SkillIcon;

	private TileData m_TileData;

	private SpriteCreator m_SpriteCreator = new SpriteCreator();

	private void OnEnable()
	{
		if (Oscillator.IsAvailable)
		{
			Oscillator instance = Oscillator.Instance;
			instance.secondEvent += new Action<int>(this.SecondTick);
		}
	}

	private void OnDisable()
	{
		if (Oscillator.IsAvailable)
		{
			Oscillator instance = Oscillator.Instance;
			instance.secondEvent -= new Action<int>(this.SecondTick);
		}
		if (this.m_SkillIcon)
		{
			this.m_SkillIcon.sprite = null;
		}
		this.m_SpriteCreator.DestroyAllCreated();
	}

	private void SecondTick(int timeStamp)
	{
		this.UpdateUI();
	}

	public void SetTileData(TileData tile)
	{
		if (tile != this.m_TileData)
		{
			this.m_TileData = tile;
			this.UpdateUI();
		}
	}

	private bool IsValid
	{
		get
		{
			return this.m_TileData != null && this.m_TileData.CityData != null && this.m_TileData.CityData.KillSkillEndTime.Count > 0;
		}
	}

	private void UpdateUI()
	{
		bool visible = false;
		if (this.IsValid)
		{
			// Only the first entry of the skill end-time dictionary is shown.
			using (Dictionary<int, long>.Enumerator enumerator = this.m_TileData.CityData.KillSkillEndTime.GetEnumerator())
			{
				if (enumerator.MoveNext())
				{
					KeyValuePair<int, long> skillEndTime = enumerator.Current;
					KingSkillInfo skillInfo = ConfigManager.inst.DB_KingSkill.GetById(skillEndTime.Key);
					if (skillInfo != null)
					{
						long leftTime = skillEndTime.Value - NetServerTime.inst.ServerTimestamp;
						if (leftTime > 0L)
						{
							this.m_SkillIcon.sprite = this.m_SpriteCreator.CreateSprite(skillInfo.ImagePath);
							this.m_LeftTime.text = Utils.FormatTime(leftTime, false, false, true);
							// SkillParam1 is read as hours: 1800 s left of a 1-hour skill gives
							// 1800 / 3600 = 0.5, so the bar shrinks as time runs out.
							float progress = leftTime / (skillInfo.SkillParam1 * 3600f);
							this.m_Slider.SetProgress(progress);
							visible |= (leftTime > 0L);
						}
					}
				}
			}
		}
		// The root is hidden unless a known skill still has time left.
		this.m_RootNode.SetActive(visible);
	}
}
