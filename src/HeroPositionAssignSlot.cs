/*
 * One selectable entry in the council hero list: SetData stores a card and fills the portrait, the
 * name and frame in the hero's quality colour, the level text, the title and the stars from the
 * hero config. Clicking the frame raises OnHeroFramePressed with the stored card, and RefreshUI
 * turns the highlight on only when the given card has the same LegendId.
 */
using System;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UnityEngine;

public class HeroPositionAssignSlot : MonoBehaviour {
	[SerializeField]
	private ParliamentHeroItem _parliamentHeroItem;
	[SerializeField]
	private UILabel _heroNameText;
	[SerializeField]
	private UILabel _heroLevelText;
	[SerializeField]
	private UILabel _heroTitleText;
	[SerializeField]
	private GameObject _highlightNode;
	[SerializeField]
	private UISprite _heroFrameSprite;
	[SerializeField]
	private ParliamentHeroStar _parliamentHeroStar;
	
	private LegendCardData _legendCardData;
	public Action<LegendCardData> OnHeroFramePressed;
	public long LegendId
	{
		get 
		{
			if (_legendCardData != null)
			{ 
				return _legendCardData.LegendId;
			}
			// 0 when no card has been set.
			return 0;
		}
	}
	
	public void SetData(LegendCardData legendCardData)
	{
		_legendCardData = legendCardData;
		UpdateUI();
	}

    public void OnHeroFrameClicked()
    {
        // An empty slot ignores clicks, so listeners receive a card.
        if (_legendCardData == null)
        {
            return;
        }

        if (OnHeroFramePressed != null)
        {
            OnHeroFramePressed(_legendCardData);
        }
    }

    public void RefreshUI(LegendCardData legendCardData)
    {
        // An empty slot clears its highlight.
        NGUITools.SetActive(_highlightNode, _legendCardData != null && _legendCardData.LegendId == legendCardData.LegendId);
    }

	private void UpdateUI()
	{
		if (_legendCardData == null)
		{
			return;
		}
        
        _parliamentHeroItem.SetData(_legendCardData, true);

        ParliamentHeroInfo parliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get(_legendCardData.LegendId);
		// Without config for the hero only the portrait is filled; the texts keep whatever they
		// showed before.
		if (parliamentHeroInfo != null)
		{
            _parliamentHeroItem.SetGrey(parliamentHeroInfo.quality, false);
            _heroNameText.text = parliamentHeroInfo.Name;
            _heroNameText.color = parliamentHeroInfo.QualityColor;
            
            Dictionary<string, string> para = new Dictionary<string, string>();
            // The level goes into placeholder "0" of the localized label; e.g. level 7 fills it
            // with "7".
            para.Add("0", _legendCardData.Level.ToString());
            _heroLevelText.text = ScriptLocalization.GetWithPara("id_lv_num", para, true);
        
			_heroTitleText.text = HeroCardUtils.GetHeroTitle(_legendCardData.LegendId);
            _parliamentHeroStar.SetData(parliamentHeroInfo, _legendCardData, false);

			_heroFrameSprite.color = parliamentHeroInfo.QualityColor;
		}
	}
}
