/*
 * Builds one troop-detail block of a war report: the owner name, a grid of legend cards, a
 * vertical list of soldier-type headers each followed by one row per soldier, and the dragon
 * section. SeedData drives everything. It measures the templates, picks a starting y, corrects it
 * for the legend area, then Layout stacks clones downward through the shared myheight cursor.
 * Every clone goes into pool, and Reset, reached through OnFinalize, restores the templates and
 * returns the clones, so it has to run before the item is seeded again. Altar-result mails get a
 * trimmed layout in AdjustWarReportDisplay.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;

public class TroopDetailItem : MonoBehaviour, IRecycle
{
    /// <summary>
    /// Extra horizontal space added to a legend card's width to get the column step.
    /// </summary>
    private const float parliaGapX = 300f;
    public const int EACH_LINE_HERO_COUNT = 3;  //评价页面一行放几个伟人
    public UILabel owner;
	public GameObject soldierType;
	public SoldierInfo soldierInfo;
    public DragonSkillForWarReportComponent dragonUI;
    public GameObject legendContainer;
    public GameObject parliaitem;

    public GameObject noDragon;
    public GameObject noLegend;

    /// <summary>
    /// Filled from the template widgets at the start of each SeedData.
    /// </summary>
    float soldierTypeHeight;
	float soldierInfoHeight;
    float parliaItemWidth;

	/// <summary>
	/// Running y cursor for soldier rows; Layout moves it down by the full height of every header
	/// and row it places.
	/// </summary>
	float myheight = 0;
    /// <summary>
    /// X for the next legend card, recomputed after each card; SeedData resets it to the template's
    /// x.
    /// </summary>
    float parliaX = 0;
    /// <summary>
    /// Original height of the legend background, cached on first use so repeated seeding does not
    /// keep growing the frame.
    /// </summary>
    int parliaFrameHeight = 0;
    
    // pre-spawned pool.
    private List<GameObject> pool = new List<GameObject>();

    /// <summary>
    /// Vertical step between legend rows is a card's height minus this value, so rows overlap by
    /// it.
    /// </summary>
    public const int HERO_HEIGHT_OFFSET = 130;//一行伟人上下距离
    public class Data {
        public string ownername;
        public Dictionary<string, List<SoldierInfo.Data>> soldiers;
        public Hashtable dragondata = new Hashtable();
        public bool needdragon;
        public List<Hashtable> legends = new List<Hashtable>();   //英雄传记，存储英雄信息的键值对，会传入ParliaInfo中
        public bool showLegend = true;
        public AbstractMailEntry mail;   //大祭坛战报新增
    }
    
	/// <summary>
	/// Order matters: myheight must be final, including the legend correction, before the Layout
	/// calls below read it. The templates are hidden only after their clones are spawned.
	/// </summary>
	public void SeedData(Data d) {
	    owner.text = d.ownername;

	    soldierTypeHeight = soldierType.GetComponent<UIWidget>().height;
		soldierInfoHeight = soldierInfo.GetComponent<UIWidget>().height;
        parliaItemWidth = parliaitem.GetComponent<UIWidget>().width + parliaGapX;

        // Altar results start the list at the owner label; other mails start at the top edge of
        // the soldier-type template, for example y 100 with height 40 gives 120.
        if (d.mail != null && d.mail.type == MailType.MAIL_TYPE_DRAGON_ALTER_RESULT)
        {
            myheight = owner.transform.localPosition.y;
        }
        else
        {
            myheight = soldierType.transform.localPosition.y + soldierTypeHeight / 2;
        }

        parliaX = parliaitem.transform.localPosition.x;

        //设置英雄传记页面，放英雄名字
        if (d.legends != null && d.legends.Count != 0)
        {
            legendContainer.SetActive(d.showLegend);
            LayoutLegend(d.legends, d.ownername);
            noLegend.SetActive(false);
        }
        else
        {
            legendContainer.SetActive(false);
            noLegend.SetActive(d.showLegend);
        }

        //不显示英雄传记
        if (!d.showLegend)
        {
            myheight += soldierTypeHeight + soldierInfoHeight;
        }
        else if (d.legends != null && d.legends.Count > 3)
        {
            int CorrectionPlayer = parliaitem.GetComponent<UIWidget>().height - HERO_HEIGHT_OFFSET;
            myheight -= CorrectionPlayer;

            Transform bgtr = legendContainer.transform.Find("legend_bg");
            if(bgtr)
            {
                UISprite framebg = bgtr.GetComponent<UISprite>();
                if(framebg)
                {
                    if(parliaFrameHeight <= 0)
                    {
                        parliaFrameHeight = framebg.height;
                    }
                    framebg.height = parliaFrameHeight + CorrectionPlayer;
                }
            }

           
        }

        // Clones made in LayoutLegend were set active themselves, so hiding the template affects
        // only the template.
        parliaitem.gameObject.SetActive(false); //设置从prefab复制的item不见

		// Types are laid out in this fixed order, and any other key in d.soldiers is ignored.
		// d.soldiers must not be null.
		List<SoldierInfo.Data> list = null;
		d.soldiers.TryGetValue("infantry", out list);
		if (list != null) {
			Layout("infantry", list);
			list = null;
		}
		d.soldiers.TryGetValue("cavalry", out list);
		if (list != null) {
			Layout("cavalry", list);
			list = null;
		}
		d.soldiers.TryGetValue("ranged", out list);
		if (list != null) {
			Layout("ranged", list);
			list = null;
		}
		d.soldiers.TryGetValue("siege", out list);
		if (list != null) {
			Layout("siege", list);
			list = null;
		}
		d.soldiers.TryGetValue("trap", out list);
		if (list != null) {
			Layout("trap", list);
			list = null;
		}

		soldierType.SetActive(false);
		soldierInfo.gameObject.SetActive(false);

        Debug.Log(d.dragondata);
        if (d.dragondata != null)
        {
            Debug.Log(d.dragondata.Count);
        }
        Debug.Log(d.needdragon);

        //龙技能为空或者null时显示noDragon
        if (d.needdragon)
        {
            if (d.dragondata != null && d.dragondata.Count > 0)
            {
                NGUITools.SetActive(noDragon, false);
            }
            else
            {
                NGUITools.SetActive(noDragon, true);
            }
        }
        else
        {
            NGUITools.SetActive(noDragon, true);
        }

        dragonUI.FeedData<DragonSkillForWarReportComponentData>(d.dragondata);
        AdjustWarReportDisplay(d);
	}

    /// <summary>
    /// 设置英雄传记页面
    /// </summary>
    /// <param name="legend">A list of parliament legend.</param>
    void LayoutLegend(List<Hashtable> legend, string name)
    {
        // Three cards per row. Trace with step W: i=0 uses the template x, i=1 x=W, i=2 x=2W, then
        // parliaX wraps to 0, so i=3 sits at x 0 one row lower.
        int i = 0;
        foreach (var le in legend)
        {
            var go = PrefabManagerEx.Instance.Spawn(parliaitem.gameObject, legendContainer.transform);
            go.gameObject.SetActive(true);

            pool.Add(go); //prepare to destory it.

            var ddy = new Vector3();
            ddy = parliaitem.transform.localPosition;
            ddy.x = parliaX;

            go.transform.localScale = parliaitem.transform.localScale;

            go.transform.localPosition = ddy + Vector3.down * (go.GetComponent<UIWidget>().height - HERO_HEIGHT_OFFSET) * (i / EACH_LINE_HERO_COUNT);
            parliaX = (parliaItemWidth) * ((i + 1) % EACH_LINE_HERO_COUNT);

            var pi = go.GetComponent<ParliaInfo>();
            pi.SeedData(le, name);

            ++i;
        }
    }
    
    /// <summary>
    /// Each header and row is centred by stepping half its height before placing it and half after.
    /// Example: header 40, row 60, cursor 0 puts the header at -20, the first row at -70, and
    /// leaves the cursor at -100.
    /// </summary>
    void Layout(string type, List<SoldierInfo.Data> ss) {
        myheight -= soldierTypeHeight / 2;
		var go = PrefabManagerEx.Instance.Spawn(soldierType.gameObject, soldierType.transform.parent);
		go.SetActive(true);

        pool.Add(go); //prepare to destory it.

		var goy = new Vector3();
		goy = soldierType.transform.localPosition;
		goy.y = myheight;
		go.transform.localPosition = goy;

		UILabel soldierName = go.GetComponentInChildren<UILabel>();
		if (null != soldierName) {
			soldierName.text = ScriptLocalization.Get(type+"_name");
		}

        myheight -= soldierTypeHeight / 2;//军种与item不重叠

		foreach (var s in ss) {
			myheight -= soldierInfoHeight / 2;
            var newgo = PrefabManagerEx.Instance.Spawn(soldierInfo.gameObject, soldierInfo.transform.parent);
			newgo.gameObject.SetActive(true);

            pool.Add(newgo); //prepare to destory it.
			
			var newgoy = new Vector3();
			newgoy = soldierInfo.transform.localPosition;
			newgoy.y = myheight;
			newgo.transform.localPosition = newgoy;

            myheight -= soldierInfoHeight / 2;//每条记录细节不重叠

            var si = newgo.GetComponent<SoldierInfo>();
            si.SeedData(s);
        }
    }
    
    ///<summary>
    ///由于大祭坛战报和联盟战报下巡逻战报是要独立开的 所以这时要对UI上的显示做一些调整
    ///</summary>
    ///<param name="d">TroopDetailItem.Data"的实例</param>
    void AdjustWarReportDisplay(Data d)
    {
        // ApplyForAltarReport(true) turns on the titles and the NoLegend child without conditions,
        // so the per-case toggles after it must run later to hide what doesn't apply.
        if (d.mail != null && d.mail.type == MailType.MAIL_TYPE_DRAGON_ALTER_RESULT)
        {
            ApplyForAltarReport(false);
            noLegend.SetActive(false);
            legendContainer.SetActive(false);
            NGUITools.SetActive(noDragon, false);
        }
        else
        {
            ApplyForAltarReport(true);

            if (d.legends != null && d.legends.Count != 0)
            {
                legendContainer.SetActive(d.showLegend);
                noLegend.SetActive(false);
            }
            else
            {
                legendContainer.SetActive(false);
                noLegend.SetActive(d.showLegend);
            }

            if (d.needdragon)
            {
                if (d.dragondata != null && d.dragondata.Count > 0)
                {
                    NGUITools.SetActive(noDragon, false);
                }
                else
                {
                    NGUITools.SetActive(noDragon, true);
                }
            }
            else
            {
                NGUITools.SetActive(noDragon, true);
            }
        }

        #region 隐藏英雄传记
        // Runs after ApplyForAltarReport, which re-enabled LegendTitle, so the hide takes effect.
        if (!d.showLegend)
        {
            Transform tmp = transform.FindChild("LegendTitle");
            if(tmp)
            {
                tmp.gameObject.SetActive(false);
            }
        }
        #endregion
    }

    /// <summary>
    /// 设置大祭坛战报是否显示玩家名、英雄传记和龙技能部分
    /// </summary>
    /// <param name="enable">If set to <c>true</c> enable.</param>
    private void ApplyForAltarReport(bool enable)
    {
        // Each named child must exist under this transform; if FindChild returns null, reading
        // gameObject throws.
        this.transform.FindChild("NoLegend").gameObject.SetActive(enable);
        this.transform.FindChild("your").gameObject.SetActive(enable);
        this.transform.FindChild("PlayerNameBg").gameObject.SetActive(enable);
        this.transform.FindChild("LegendTitle").gameObject.SetActive(enable);
        this.transform.FindChild("DragonTitle").gameObject.SetActive(enable);
        dragonUI.gameObject.SetActive(enable);
    }


    public void OnInitialize() { }

    public void OnFinalize()
    {
        Reset();
    }

    // Called by the recycler to reset the item.
    public void Reset()
    {
        // Restore soldier type and info prefabs.
        soldierType.SetActive(true);
        // Re-enables the templates that SeedData hid, so the next SeedData can measure them and
        // spawn from them.
        soldierInfo.gameObject.SetActive(true);
        
        //销毁ParliaInfo,内部有子类武将图片，有一个引用计数是5个，设置其为null有机会降到0使得AssetBundle卸载，否则就会造成消耗内存
        ParliaInfo[] com = this.GetComponentsInChildren<ParliaInfo>(true);
        // Includes inactive children, so hero cards inside a hidden legend container are reset
        // too.
        for(int i = 0;i < com.Length;++i)
        {
            com[i].Reset();
        }

        // Destroy the children  prefabs.
        foreach(GameObject go in pool)
        {
            // Detached before it goes back to PrefabManagerEx, so the pooled object no longer sits
            // under this item.
            go.transform.parent = null;
            PrefabManagerEx.Instance.Destroy(go);
        }
        pool.Clear();//Remember clean the list for next usage!
    }
}
