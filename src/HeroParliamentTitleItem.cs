/*
 * Renders one council position slot. Init reads the ParliamentInfo from the item's data, sets the
 * title and the civil or military background, and starts the slot empty. The dialog then calls
 * UpdateAssignedData with the card at this position, or null. An empty slot shows its lock state
 * against the stronghold level, while a filled slot shows the hero item and its name. The other
 * methods read info, so Init must have set it.
 */
using UnityEngine;
using System.Collections.Generic;
using static Benefits;
using PopupMenu;

// one title tab widget of the hero parliament dialog 
public class HeroParliamentTitleItem : ComponentRenderBase
{
    [SerializeField]
    private GameObject _UnassaignedCaseGo;
    [SerializeField]
    private ParliamentHeroItem _HeroItem;
    [SerializeField]
    private UILabel _TitleLabel;
    [SerializeField]
    private UILabel _NameLabel;
    [SerializeField]
    private UILabel _UnlockLabel;
    [SerializeField]
    private GameObject _CivilBg;
    [SerializeField]
    private GameObject _MilitaryBg;
    
    private DB.LegendCardData legendCardData;
    
    private ParliamentInfo info;
    
    public void UpdateAssignedData(DB.LegendCardData cardData)
    {
        if(cardData == null)
        {
            SetupEmptySlot();
        }
        else
        {
            SetupHeroSlot(cardData);
        }
    }
    
    public override void Init()
    {
        base.Init();
        var titleDataItem = data as HeroParliamentTitleItemData;
        if (titleDataItem == null)
            return;
        
        info = titleDataItem.ParliamentInfo;
        if(info == null){
            return;
        }
        _TitleLabel.text = info.Name;

        // The background comes from hero config looked up by this position's internalId; when
        // there is none, neither background is toggled.
        ParliamentHeroInfo heroInfo = ConfigManager.inst.DB_ParliamentHero.Get(info.internalId);
        if(heroInfo!=null){
            NGUITools.SetActive(_CivilBg, heroInfo.positionType == (int)HeroCardPositionType.Civil);
            NGUITools.SetActive(_MilitaryBg, heroInfo.positionType == (int)HeroCardPositionType.Military); 
        }

        SetupEmptySlot();
    }

    private void SetupEmptySlot()
    {
        NGUITools.SetActive(_UnassaignedCaseGo, true);
        NGUITools.SetActive(_HeroItem.gameObject, false);

        // The slot is unlocked when the stronghold level is at least unlockLevel. With unlockLevel
        // 10 and level 9 it shows locked, with the requirement text filled with num 10.
        bool unlock = PlayerData.inst.CityData.mStronghold.mLevel >= info.unlockLevel;
        _NameLabel.text = unlock ? Utils.XLAT("hero_council_position_vacant") : Utils.XLAT("hero_council_position_locked");
        if(!unlock){
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("num", info.unlockLevel.ToString());
            string text = I2.Loc.ScriptLocalization.GetWithPara ("tavern_daily_rewards_unlock_requirement", para, true);
            // When localization returns null, the label keeps its previous text.
            if(text != null)
                _UnlockLabel.text = text;
        }else{
            // An unlocked slot hides the container that holds the unlock label.
            NGUITools.SetActive(_UnlockLabel.transform.parent.gameObject, false);
        }
        
        var plusIconGo = _UnassaignedCaseGo.transform.Find("PlusIcon").gameObject;
        NGUITools.SetActive(plusIconGo, HeroCardUtils.ShouldPositionShowPlus(info));
        var iconTexture = _UnassaignedCaseGo.transform.Find("Texture").GetComponent<UITexture>();
        if(iconTexture!=null)
            BuilderFactory.Instance.HandyBuild(iconTexture, info.ImagePath, null);
    }

    private void SetupHeroSlot(DB.LegendCardData heroData)
    {
        NGUITools.SetActive(_UnassaignedCaseGo, false);
        NGUITools.SetActive(_HeroItem.gameObject, true);
        _HeroItem.SetData(heroData);

        // The name is looked up by the card's LegendId; when there is no config, the name label
        // keeps its earlier text.
        ParliamentHeroInfo parliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get(heroData.LegendId);
        if(parliamentHeroInfo == null){
            return;
        }
        _NameLabel.text = parliamentHeroInfo.Name;
    }
    
    public override void Dispose()
    {
        base.Dispose();
    }

    public int GetTitlePosition()
    {
        // The position number is the key the dialog uses to match cards to slots.
        return info.GetPosition();
    }

    public void OnItemClicked()
    {
        // The same unlock rule as the empty slot, so clicks on locked slots do nothing.
        bool unlock = PlayerData.inst.CityData.mStronghold.mLevel >= info.unlockLevel;
        if(unlock){
            UI.UIManager.inst.OpenDlg("HeroCard/HeroPositionAssignDlg", new HeroPositionAssignDlg.Parameter() { heroPosition = GetTitlePosition() }, true, true, true);
        }
    }
}
