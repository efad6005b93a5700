/*
 * Row that pairs a scaled-down ParliamentHeroItem with name, title and score labels for one owned
 * legend card. SetData loads the item prefab and instantiates a new item under this object on each
 * call. It fills the item with the card, then sets the labels from the hero config and the card's
 * Score.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;

public class ParliamentHeroItemExt : MonoBehaviour
{
    ParliamentHeroItem normalInfo;

    [SerializeField] private UILabel labelTitle;
    [SerializeField] private UILabel labelName;
    [SerializeField] private UILabel labelScore;

    private GameObject _HeroBookItemTemplate;

    public void SetData(LegendCardData legendCardData)
    {
        if (legendCardData == null)
        {
            D.error("ParliamentHeroCard::SetData(ParliamentHeroInfo:null)");
            return;
        }

        _HeroBookItemTemplate = AssetManager.Instance.HandyLoad("Prefab/UI/Common/ParliamentHeroItem", null) as GameObject;

        normalInfo = CreateHeroBookItem();
        normalInfo.ShowlabelLevel(true);
        normalInfo.SetData(legendCardData);
        // The LegendId must exist in DB_ParliamentHero, because info.Name is read without a null
        // check.
        ParliamentHeroInfo info = ConfigManager.inst.DB_ParliamentHero.Get(legendCardData.LegendId);
        labelName.text = info.Name;
        labelTitle.text = HeroCardUtils.GetHeroTitle(legendCardData.LegendId);
        Dictionary<string, string> para2 = new Dictionary<string, string>();        
        para2.Add("0", legendCardData.Score.ToString());
        labelScore.text = I2.Loc.ScriptLocalization.GetWithPara("hero_score_level_num", para2);
    }
    
    protected ParliamentHeroItem CreateHeroBookItem()
    {
        GameObject go = UnityEngine.Object.Instantiate(_HeroBookItemTemplate);
        go.transform.SetParent(this.transform);
        go.transform.localPosition = Vector3.zero;
        Vector3 scale = Vector3.one;
        // Only x and y are scaled to 0.6; z stays at 1.
        scale.x = scale.y = 0.6f;
        go.transform.localScale = scale;
        ParliamentHeroItem uiHeroItem = go.GetComponent<ParliamentHeroItem>();
        return uiHeroItem;
    }

}
