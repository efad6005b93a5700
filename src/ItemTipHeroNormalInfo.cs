/*
 * Draws the hero card inside the item tip. SetData stores the hero config and item id, then
 * UpdateUI fills the icon, background, level text, quality-colored name, stars and frame color,
 * and hides the red point, summon button, summon sprite and progress bar. Fragment checks compare
 * the hero's ChipCount with the summonChipsReq of its quality. Clicking the card opens the
 * fragment detail popup, and Dispose releases the two textures built through BuilderFactory.
 */
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

public class ItemTipHeroNormalInfo : MonoBehaviour
{

	[SerializeField]
	private UITexture icon;
	[SerializeField]
	private UITexture background;
	[SerializeField]
	private GameObject _redPointNode;
	[SerializeField]
	private UIButton _summonButton;
	[SerializeField]
	private UILabel _heroNameText;
	[SerializeField]
	private UIProgressBar _progressBar;
	[SerializeField]
	private UILabel _progressText;
	[SerializeField]
	private UILabel _heroLevelText;
	[SerializeField]
	private UILabel _heroTitleText;
	[SerializeField]
	private GameObject _heroTitleNode;
	[SerializeField]
	private UISprite _heroFrameSprite;
	[SerializeField]
	private UISprite _heroCanSummonSprite;

	[SerializeField]
	private ParliamentHeroStar _parliamentHeroStar;

	/// <summary>
	/// Null until SetData; the getters below check it and fall back to defaults.
	/// </summary>
	private ParliamentHeroInfo _parliamentHeroInfo;

	private long itemId;

	protected bool RedPointShow
	{
		get
		{
			long currentFragments = GetCurrentFragments();
			int fragments = GetSummonFragmentsCount();
			return currentFragments >= fragments;
		}
	}

	/// <summary>
	/// Example: ChipCount 30 against a requirement of 50 gives false; with no hero info both sides
	/// are 0, so it gives true.
	/// </summary>
	public bool HeroSummonable
	{
		get
		{
			long currentFragments = GetCurrentFragments();
			int fragments = GetSummonFragmentsCount();
			return currentFragments >= fragments;
		}
	}

	public void Dispose()
	{
		// Releases the textures that ShowHeroDetail built and Utils.SetItemBackground set.
		BuilderFactory.Instance.Release(icon);
		BuilderFactory.Instance.Release(background);
	}

	public void SetData(ParliamentHeroInfo parliamentHeroInfo, long itemId)
	{
		this._parliamentHeroInfo = parliamentHeroInfo;
		this.itemId = itemId;
		UpdateUI();
	}

	public void OnSummonButtonClicked()
	{
		if (_parliamentHeroInfo == null)
		{
			return;
		}
	}

	/// <summary>
	/// Does nothing before SetData; otherwise passes the local player's uid and the hero's
	/// internalId.
	/// </summary>
	public void OnHeroCardClicked()
	{
		if (_parliamentHeroInfo != null)
		{
			UIManager.inst.OpenPopup("ParliamentHero/HeroFragmentDetailPopup", new HeroFragmentDetailPopup.Parameter()
			{
				UserId = PlayerData.inst.uid,
				HeroTemplateId = _parliamentHeroInfo.internalId
			});
		}
	}

	private void UpdateUI()
	{
		// Runs first so icon, background, level and title are set before name and stars.
		ShowHeroDetail();
		_heroNameText.text = GetName();
		if (_parliamentHeroInfo != null)
		{
			_heroNameText.color = _parliamentHeroInfo.QualityColor;
		}
		long currentFragments = GetCurrentFragments();
		int fragments = GetSummonFragmentsCount();
		// The red point and summon button stay hidden here whatever the fragment counts are.
		NGUITools.SetActive(_redPointNode, false);
		NGUITools.SetActive(_summonButton.gameObject, false);
		CheckStarsStatus();
		CheckSummonStatus(currentFragments >= fragments);
	}

	private void CheckSummonStatus(bool showHighlight)
	{
		NGUITools.SetActive(_heroCanSummonSprite.gameObject, false);
	}

	/// <summary>
	/// Works from itemId alone, so the item must exist in DB_Items for its ImagePath.
	/// </summary>
	private void ShowHeroDetail()
	{
		Utils.SetItemBackground(background, itemId);

		ItemStaticInfo itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
		BuilderFactory.Instance.Build(icon, itemStaticInfo.ImagePath, null, true, false, true, string.Empty);

		_heroLevelText.text = GetHeroLevelDescription();

		_heroTitleText.text = GetHeroTitle();

		NGUITools.SetActive(_progressBar.gameObject, false);
		NGUITools.SetActive(_heroTitleNode, true);
	}

	private void CheckStarsStatus()
	{
		// Skipped before SetData, so stars and frame color keep their previous state.
		if (_parliamentHeroInfo != null)
		{
			_parliamentHeroStar.SetData(_parliamentHeroInfo, null, false);
			_heroFrameSprite.color = _parliamentHeroInfo.QualityColor;
		}
	}

	private void ShowHeroSummonEffect()
	{
		if (_parliamentHeroInfo != null)
		{
			HeroRecruitLuckyDrawDialog.Parameter parameter = new HeroRecruitLuckyDrawDialog.Parameter();
			HeroRecruitPayloadData payload = new HeroRecruitPayloadData();
			payload.Decode(Utils.Hash(new object[]
            {
                "type", "hero",
                "hero_id", _parliamentHeroInfo.internalId,
                "num", 1
            }));
			parameter.heroPayload = payload;
			parameter.showButton = false;
			parameter.heroRecruitData = new HeroRecruitDataGold();
			UIManager.inst.OpenDlg("HeroCard/HeroRecruitLuckyDrawDialog", parameter, true, true, true);
		}
	}

	private int GetMaxStars()
	{
		return HeroCardUtils.GetHeroMaxStars(_parliamentHeroInfo.internalId);
	}

	private int GetCurrentStars()
	{
		if (_parliamentHeroInfo != null)
		{
			ParliamentHeroQualityInfo parliamentHeroQualityInfo = ConfigManager.inst.DB_ParliamentHeroQuality.Get(_parliamentHeroInfo.quality.ToString());
			if (parliamentHeroQualityInfo != null)
			{
				return parliamentHeroQualityInfo.initialStar;
			}
		}
		return 1;
	}

	private long GetCurrentFragments()
	{
		// Zero when there is no hero info.
		if (_parliamentHeroInfo != null)
		{
			return _parliamentHeroInfo.ChipCount;
		}
		return 0;
	}

	private int GetSummonFragmentsCount()
	{
		if (_parliamentHeroInfo != null)
		{
			// Quality key is its string form; a missing row gives 0, which any fragment count
			// meets.
			ParliamentHeroQualityInfo parliamentHeroQualityInfo = ConfigManager.inst.DB_ParliamentHeroQuality.Get(_parliamentHeroInfo.quality.ToString());
			if (parliamentHeroQualityInfo != null)
			{
				return parliamentHeroQualityInfo.summonChipsReq;
			}
		}
		return 0;
	}

	private int GetNextStarFragments()
	{
		ParliamentHeroStarInfo parliamentHeroStarInfo = ConfigManager.inst.DB_ParliamentHeroStar.Get(GetCurrentStars().ToString());
		if (parliamentHeroStarInfo != null)
		{
			return parliamentHeroStarInfo.nextStarChipReq;
		}
		return 0;
	}

	private string GetName()
	{
		if (_parliamentHeroInfo != null)
		{
			return _parliamentHeroInfo.Name;
		}
		return string.Empty;
	}

	private int GetHeroLevel()
	{
		return 1;
	}

	/// <summary>
	/// Fills placeholder "0" of "id_lv_num" with GetHeroLevel, which gives 1.
	/// </summary>
	private string GetHeroLevelDescription()
	{
		Dictionary<string, string> para = new Dictionary<string, string>();
		para.Add("0", GetHeroLevel().ToString());
		return ScriptLocalization.GetWithPara("id_lv_num", para);
	}

	private string GetHeroTitle()
	{
		return string.Empty;
	}
}
