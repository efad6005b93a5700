/*
 * Shows the report of an attack on a world monster. OnShow deserializes a WarReport from the
 * parameter hashtable. Init uses its data to pick the win or loss header, look up the monster's
 * config and sum the attacker's troops into MonsterOverview. On a win, it also lays out reward
 * icons cloned from the reward template. Item icons carry their item id so that click and press
 * show item tips. OnHide resets the scroll view, destroys the cloned icons and shows the template
 * again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UI;
using DB;

public class MonsterReportPopup : BaseReportPopup
{
    WarReportContent wrc;

    public UIScrollView sv;
    
    public UILabel winLbl;
    public UILabel lossLbl;
    
    public MonsterOverview monsteroverview;

    public GameObject resultGroup;
    public GameObject rewardGroup;
    public Icon reward;
    public UILabel losstip;
    public UISprite bg;
    public GameObject itemgroup;

    List<GameObject> pool = new List<GameObject>();

    public float gapX = 400f;
    public float gapY = -200f;

    private void Init()
    {
        bool isWinner = wrc.IsWinner();
        if (isWinner)
        {
            BuilderFactory.Instance.HandyBuild(this.headerTexture, "Texture/GUI_Textures/mail_report_winner", null);
        }
        else
        {
            BuilderFactory.Instance.HandyBuild(this.headerTexture, "Texture/GUI_Textures/mail_report_loser", null);
        }

        time.text = Utils.FormatTimeForMail(mailtime);
        long uid = 0l;
        // The defender uid is parsed into a long starting at 0 and used to fetch the encounter
        // config for the name, level and image.
        DatabaseTools.UpdateData(wrc.defender.uid, ref uid);
        WorldEncounterData info = ConfigManager.inst.DB_WorldEncount.GetData(uid);
        string defenderName = I2.Loc.ScriptLocalization.Get("id_lv", true) + info.level + " " + info.Name;

        MonsterOverview.Data ov = new MonsterOverview.Data();
        ov.name = defenderName;
        ov.icon = info.MonsterImage;
        ov.k = wrc.defender.k;
        ov.x = wrc.defender.x;
        ov.y = wrc.defender.y;

        // All four totals are computed from the attacker's troop detail, so the panel describes
        // the player's own troops.
        ov.powerlost = wrc.CalculateAllPowerLost(wrc.attacker_troop_detail);

        ov.totalTroop = wrc.CalculateAllTroop(wrc.attacker_troop_detail);

        ov.wounded = wrc.CalculateAllTroopWound(wrc.attacker_troop_detail);
        ov.survived = wrc.CalculateAllTroopSurvive(wrc.attacker_troop_detail);

        ov.dsht = wrc.attacker.dragon;
        monsteroverview.SeedData(ov);

        // Rewards are built only on a win; a loss shows the loss tip instead.
        if (isWinner)
        {
            rewardGroup.SetActive(true);
            losstip.gameObject.SetActive(false);
            SummarizeRewards();
        }
        else
        {
            rewardGroup.SetActive(false);
            losstip.gameObject.SetActive(true);
        }

        // The template icon is hidden after any clones have been spawned from it; Reset shows it
        // again.
        HideTemplate(true);
    }

    /// <summary>
    /// 奖励物可能有多种类型--winner才有
    /// </summary>
    private void SummarizeRewards()
    {
        List<IconData> rewards = new List<IconData>();
        if (wrc.dragon_attr != null)
        {
            // Experience and dark power are strings, and each is shown only when it is not exactly
            // '0'.
            if ("0" != wrc.dragon_attr.lord_exp)
            {
               IconData lordExpData = new IconData("Texture/ItemIcons/player_profile_xp", new string[] { I2.Loc.ScriptLocalization.Get("id_lord_xp", true), "+" + wrc.dragon_attr.lord_exp });
               rewards.Add(lordExpData);
            }
            if ("0" != wrc.dragon_attr.dragon_exp)
            {
                IconData lordExpData = new IconData("Texture/ItemIcons/item_dragon_exp", new string[] { I2.Loc.ScriptLocalization.Get("id_dragon_xp", true), "+" + wrc.dragon_attr.dragon_exp });
                rewards.Add(lordExpData);
            }
            if ("0" != wrc.dragon_attr.dark)
            {
                IconData lordExpData = new IconData("Texture/Dragon/icon_dragon_power_dark", new string[] { I2.Loc.ScriptLocalization.Get("id_assault_power", true), "+" + wrc.dragon_attr.dark });
                rewards.Add(lordExpData);
            }
            
        }
        if (wrc.attacker.rewards != null)
        {
            //物品
            foreach (var kvp in wrc.attacker.rewards)
            {
                long itemId = 0;
                DatabaseTools.UpdateData(kvp.Key, ref itemId);
                ItemStaticInfo ii = ConfigManager.inst.DB_Items.GetItem(itemId);
                string _iconPath = ii.ImagePath;
                string _nameTag = I2.Loc.ScriptLocalization.Get(ii.Loc_Name_Id, true);
                // Item icons use the item's localized name and 'X' plus the count, and keep the
                // internal id in Data for the tips.
                IconData icondata = new IconData(_iconPath, new string[] { ii.LocName, "X" + kvp.Value });
                icondata.Data = ii.internalId;
                rewards.Add(icondata);
            }
        }

        if (wrc.attacker.kingdom_coin > 0)
        {
            IconData kcdata = new IconData("Texture/Alliance/kingdom_coin", new string[] { I2.Loc.ScriptLocalization.Get("throne_treasury_currency_name", true), "X" + wrc.attacker.kingdom_coin.ToString() });
            rewards.Add(kcdata);
        }

        // With no rewards, no icons are spawned and the background keeps its height.
        if (rewards.Count == 0)
            return;

        var positions = new List<Vector3>(rewards.Count);
        // Positions start at the template's local position and step by gapX and gapY; one icon is
        // spawned per position into the template's parent.
        Utils.ArrangePositionMode1(reward.transform.localPosition, rewards.Count, gapX, gapY, ref positions, 4);
        for (int i = 0; i < positions.Count; i++)
        {
            GameObject go = PrefabManagerEx.Instance.Spawn(reward.gameObject, reward.transform.parent);
            pool.Add(go);
            go.transform.localPosition = positions[i];
            Icon item = go.GetComponent<Icon>();
            item.OnIconClickDelegate = OnIconClick;
            item.OnIconPressDelegate = OnIconPress;
            item.OnIconRelaseDelegate = OnIconRelease;
            item.FeedData(rewards[i]);
            // Icons without Data, which are the experience, power and coin entries, get the
            // default background.
            if (rewards[i].Data == null)
            {
                item.LoadDefaultBackgroud();
            }
        }
        //背景根据物品个数缩放范围
        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(itemgroup.transform);
        bg.height = (int)b.size.y + 30;
    }

	private void OnIconClick(Icon icon)
	{
		
		IconData data= icon.data as IconData;
		if ( data!= null && data.Data != null)
		{
            // Data holds the boxed long item id set in SummarizeRewards, so only item icons reach
            // this point.
            long tid = (long)data.Data;
            Utils.ShowItemTip(tid, icon.mBorder);
		}
	}
	
	private void OnIconPress(Icon icon)
	{
		
		IconData data= icon.data as IconData;
		if ( data!= null && data.Data != null)
		{
            long tid = (long)data.Data;
            // A press starts a delayed tip, and OnIconRelease stops it.
            Utils.DelayShowTip(tid, icon.mBorder);
		}
	}
	
	private void OnIconRelease(Icon icon)
	{
		Utils.StopShowItemTip();
	}
    void Reset()
    {
        sv.ResetPosition();
        Rigidbody rigidbody = sv.transform.GetComponent<Rigidbody>();
        if (null != rigidbody)
        {
            rigidbody.isKinematic = true;
            rigidbody.useGravity = false;
        }

        HideTemplate(false);
        // Every spawned icon is detached and destroyed through PrefabManagerEx, so the next
        // showing starts empty.
        foreach (var go in pool)
        {
            go.transform.parent = null;
            PrefabManagerEx.Instance.Destroy(go);
        }
        pool.Clear();
    }

    void HideTemplate(bool hide)
    {
        reward.gameObject.SetActive(!hide);
    }

    public void GotoMonster()
    { 
        int k = 0;
        int x = 0;
        int y = 0;
        DatabaseTools.UpdateData(wrc.defender.k, ref k);
        DatabaseTools.UpdateData(wrc.defender.x, ref x);
        DatabaseTools.UpdateData(wrc.defender.y, ref y);
        GoToTargetPlace(k, x, y);
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        string json = Utils.Object2Json(param.hashtable);
        // The report's data part becomes wrc before Init runs.
        WarReport report = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<WarReport>(json);
        wrc = report.data;
        Init();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        Reset();
    }
}
