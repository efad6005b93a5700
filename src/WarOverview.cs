/*
 * Fills one player's panel in a war report: name, portrait, coordinates, power lost, troops lost,
 * dragon skills and a grid of legend hero cards. SeedData chooses the portrait source and toggles
 * the "no dragon" and "no legend" labels; CreateParliament creates one ParliamentHeroItem per
 * legend entry. Cards are kept in _AllParliamentHeroItem until DestroyAllHeroBookItem destroys
 * them and releases the portrait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WarOverview : MonoBehaviour {
    public const int EACH_LINE_HERO_COUNT = 4; //战报中一行放几个伟人
    /// <summary>
    /// UpdatePlayerBGHeight uses half of this, 175, as the extra height for a second card row.
    /// </summary>
    public const int HERO_HEIGHT = 350; //战报中伟人占据的高度
    public class Data {
        public string name;
        public string icon;
        public bool isNpc = false;  //野蛮人不能使用公用头像，要使用自定义的个人头像
        public bool isMerlinTrials;     //v试炼战报副本使用固定头像
        public bool isMerlinTower;      //v翻译塔战报频道使用固定头像
        public string setIcon;          //这个是VIP开启头像
        public int lordTitleId;          //专属头衔Id
        public string k;
        public string x;
        public string y;
        public long powerlost;
        public long trooplost;
        public Hashtable dsht;          //WarReportContent.dragon_attr
        public List<Hashtable> mylegend;    //英雄传记
    }
    public UILabel playername;
    public UITexture icon;
    public UILabel position;
    public UILabel powerlost;
    public DragonSkillForWarReportComponent dsc;
    public UILabel nodragonlbl;
    public UILabel nolegendlbl;  
    public UILabel trooplost;
    public UISprite playerBG;
    private const float parliaGapX = 30f;
    public GameObject parliaContainer;//没有伟人时，任然应该显示N/A
    private List<ParliamentHeroItem> _AllParliamentHeroItem = new List<ParliamentHeroItem>();//存储调用CreateHeroBookItem完的实体

    public void SeedData(Data d){
		playername.text = d.name;
        // Trials and tower reports build d.icon directly; players get a custom icon and then the
        // lord-title portrait check; NPCs get the anonymous portrait.
        if (d.isMerlinTrials || d.isMerlinTower)
        {
            BuilderFactory.Instance.HandyBuild(icon, d.icon, null, true, true);
        }
        else if (!d.isNpc)
        {
            CustomIconLoader.Instance.requestCustomIcon(icon, d.icon, d.setIcon);//为了适配自定义头像
            //这里需要调用专属头衔的接口以确认是否能使用专属头像
            LordTitlePayload.Instance.ApplyUserAvator(icon, d.lordTitleId, 2);
        }
        else
        {
            BuilderFactory.Instance.HandyBuild(icon, "Texture/Hero/Portrait_Icon/player_anonymous", null);
        }
        
		position.text = " X: " + d.x + " Y: " + d.y;
		// The position label is hidden only when both x and y are empty; one empty value still
		// shows it.
		if (string.IsNullOrEmpty(d.x) && string.IsNullOrEmpty(d.y)) {
			NGUITools.SetActive(position.gameObject, false);
		}
		powerlost.text = "-" + d.powerlost.ToString();

        //没有龙技能
        if (d.dsht != null)
        {
            dsc.gameObject.SetActive(true);

            dsc.FeedData<DragonSkillForWarReportComponentData>(d.dsht);
            this.nodragonlbl.gameObject.SetActive(false);

        }
        else
        {
            dsc.gameObject.SetActive(false);
            this.nodragonlbl.gameObject.SetActive(true);
        }
        //没有英雄传记显示N/A
        if (null != parliaContainer)
        {
            if (d.mylegend != null && d.mylegend.Count > 0)
            {
                parliaContainer.gameObject.SetActive(true);
                CreateParliament(d.mylegend);
                nolegendlbl.gameObject.SetActive(false);
            }
            else
            {
                parliaContainer.gameObject.SetActive(false);
                nolegendlbl.gameObject.SetActive(true);
            }      
        }
        trooplost.text = d.trooplost.ToString();
    }


    /// <summary>
    /// 重新设置战报中玩家的背景框大小
    /// </summary>
    public void UpdatePlayerBGHeight(bool adjustHeight)
    {
        if(playerBG == null)
        {
            return;
        }
        // Adds 175 to the background height, then moves the troops-lost row and this panel down by
        // 175. With a null background nothing changes.
        playerBG.height += HERO_HEIGHT / 2;

        trooplost.transform.parent.localPosition += Vector3.down * HERO_HEIGHT / 2;
        transform.localPosition += Vector3.down * HERO_HEIGHT / 2;
    }


    /// <summary>
    /// Loads the card template on every call and numbers cards from 0, so a second call places new
    /// cards over the first ones. Each card is decoded into LegendCardData and shows its level
    /// label.
    /// </summary>
    public void CreateParliament(List<Hashtable> myLegend)
    {
        GameObject heroBookItemTemplate = AssetManager.Instance.HandyLoad("Prefab/UI/Common/ParliamentHeroItem") as GameObject;
        int i = 0;
        foreach (Hashtable le in myLegend)
        {
            ParliamentHeroItem ph = CreateHeroBookItem(heroBookItemTemplate, i);
            DB.LegendCardData data = new DB.LegendCardData();
            data.Decode(le);
            ph.SetData(data, true);
            ph.ShowlabelLevel(true);
            ++i;
        }
    }

    public int GetParliamentHeroCount()
    {
        return _AllParliamentHeroItem.Count;
    }

    // 创建战报中伟人数据
    protected ParliamentHeroItem CreateHeroBookItem(GameObject _HeroBookItemTemplate, int count)
    {
        //创建图书馆对应的Item数据
        var HeroBookItemInstance = GameObject.Instantiate(_HeroBookItemTemplate);
        ParliamentHeroItem ParliamentItemTemp = HeroBookItemInstance.GetComponent<ParliamentHeroItem>();
        _AllParliamentHeroItem.Add(ParliamentItemTemp);
        HeroBookItemInstance.transform.SetParent(parliaContainer.transform);
        // Four cards per row with a 30-unit gap: card 5 sits in column 1, row 1, at x = width+30,
        // y = -(height+30).
        HeroBookItemInstance.transform.localPosition = Vector3.zero + Vector3.right * (HeroBookItemInstance.GetComponent<UIWidget>().width + parliaGapX) * (count % EACH_LINE_HERO_COUNT)
        + Vector3.down * (HeroBookItemInstance.GetComponent<UIWidget>().height + parliaGapX) * (count / EACH_LINE_HERO_COUNT);
        HeroBookItemInstance.transform.localScale = Vector3.one;
        return ParliamentItemTemp;
    }
    //销毁伟人
    public void DestroyAllHeroBookItem()
    {
        foreach (var comp in _AllParliamentHeroItem)
        {
            // The check on the component skips cards that were already destroyed together with a
            // parent.
            if (comp)
            {
                comp.gameObject.transform.SetParent(null);
                Destroy(comp.gameObject);
            }
        }

        // Also releases the portrait built by SeedData, so this call ends the panel's use of its
        // icon.
        BuilderFactory.Instance.Release(icon);
        _AllParliamentHeroItem.Clear();
    }

}
