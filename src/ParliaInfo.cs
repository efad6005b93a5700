/*
 * Shows one legend card from a hashtable. It instantiates a ParliamentHeroItem prefab under
 * scaleContainer, decodes the card data into it, and fills the name, parliament position name and
 * score labels. Reset destroys every hero item under scaleContainer, inactive ones included.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
public class ParliaInfo : MonoBehaviour
{
    public class Data
    {
        public Hashtable myLegend;
    }

    public GameObject parliaContainer;
    public GameObject scaleContainer;
    public UILabel legendname;
    public UILabel level;
    public UILabel username;
    public UILabel score;
    List<ParliamentHeroItem> _AllParliamentHeroItem = new List<ParliamentHeroItem>();


    public void SeedData(Hashtable myLegend, string _username)
    {

        CreateParliament(myLegend, _username);

    }

    public void CreateParliament(Hashtable myLegend, string _username)
    {

        // Each call loads the prefab and adds one more item under the container; Reset removes
        // them.
        GameObject _preobj = AssetManager.Instance.HandyLoad("Prefab/UI/Common/ParliamentHeroItem", null) as GameObject;
        ParliamentHeroItem cell_item = CreateHeroBookItem(_preobj);
        DB.LegendCardData _data = new DB.LegendCardData();
        _data.Decode(myLegend);
        
        cell_item.SetData(_data);
        ParliamentHeroInfo _hero = ConfigManager.inst.DB_ParliamentHero.Get(_data.LegendId);
        // The user label shows the name of the parliament position taken from the hero config, and
        // is left unchanged when no entry is found.
        ParliamentInfo _user = ConfigManager.inst.DB_Parliament.Get(_hero.ParliamentPosition.ToString());
        if (_user != null)
            username.text = _user.Name;
        legendname.text = _data.HeroName;

        // The score goes into the localized text as parameter '0'.
        score.text = I2.Loc.ScriptLocalization.GetWithPara("hero_score_level_num", new Dictionary<string, string> { { "0", _data.Score.ToString() } });
        cell_item.ShowlabelLevel(true);
    }

    protected ParliamentHeroItem CreateHeroBookItem(GameObject _HeroBookItemTemplate)
    {
        GameObject go = GameObject.Instantiate(_HeroBookItemTemplate);
        ParliamentHeroItem HeroBookItem = go.GetComponent<ParliamentHeroItem>();
        _AllParliamentHeroItem.Add(HeroBookItem);

        // The item is parented to scaleContainer with unit scale and zero position, so it sits at
        // the container's origin.
        go.transform.SetParent(scaleContainer.transform);
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        
        return HeroBookItem;
    }

    public void Reset()
    {
        ParliamentHeroItem[] all = scaleContainer.GetComponentsInChildren<ParliamentHeroItem>(true);
        foreach (var child in all)
        {
            // Detaching first removes the item from the hierarchy at once, since Destroy only
            // takes effect at the end of the frame.
            child.transform.parent = null;
            Destroy(child.gameObject);
        }
    }
}
