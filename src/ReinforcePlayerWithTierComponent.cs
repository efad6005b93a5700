/*
 * Fills a reinforcement entry for one player with a player header, an optional dragon panel and
 * one tier list per troop tier. ReinforcePlayerWithTierComponentData is built from a Hashtable of
 * player fields plus a ready list of tiers. Init copies those fields into a
 * DefaultPlayerComponentData for the header, feeds the dragon table to the dragon panel, clones
 * the tierList template once per tier under container, and finally asks the container's
 * TableContainer to reposition its children.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ReinforcePlayerWithTierComponent : ComponentRenderBase
{
	public GameObject parent;
	public GameObject container;

    public DefaultPlayerComponent user;
	public TierListComponent tierList;

    public GameObject dragon;
	
	public override void Init ()
	{
        base.Init();
        ReinforcePlayerWithTierComponentData _data = data as ReinforcePlayerWithTierComponentData;

        //feed player data
        DefaultPlayerComponentData defaultPlayerData = new DefaultPlayerComponentData();
        defaultPlayerData.portrait = _data.portrait;
        defaultPlayerData.icon = _data.icon;
        defaultPlayerData.lordTitleId = _data.lordTitleId;
        defaultPlayerData.user_name = _data.name;
        defaultPlayerData.acronym = _data.acronym;
        defaultPlayerData.troopAmount = _data.amount;
        // The level is shown with a "Lv." prefix, so a level of "12" reads "Lv.12".
        defaultPlayerData.level = "Lv." + _data.level;
        user.GetComponent<DefaultPlayerComponent>().FeedData(defaultPlayerData);

        //feed dragon data
        if(_data.dragon != null)
        {
            dragon.SetActive(true);

            DragonWithSkillComponent d = dragon.GetComponent<DragonWithSkillComponent>();
            d.FeedData<DragonWithSkillComponentData>(_data.dragon);
        }
        else
        {
            dragon.SetActive(false);
        }
        
        //feed tiers
        for (int i = 0; i < _data.tiers.Count; i++)
        {
			// tierList acts as a template: each tier gets a fresh clone parented to container and
			// fed its own tier name and unit table.
			GameObject obj = NGUITools.AddChild (container, tierList.gameObject);
            obj.GetComponent<TierListComponent>().FeedData(new TierComponentData(_data.tiers[i].tier, _data.tiers[i].list));
        }
        container.GetComponent<TableContainer>().ResetPosition();
	}
}

public class ReinforcePlayerWithTierComponentData : IComponentData
{
    public string name;
    public string portrait;
    public string icon;
    public int lordTitleId;
    public string acronym;
    public string level;
    public string amount;
    public Hashtable dragon;
	public List<TierComponentData> tiers;

	/// <summary>
	/// Missing keys fall back to defaults: empty name, acronym and amount, and "0" for portrait,
	/// icon and level. lordTitleId stays 0 when lord_title is absent and becomes 0 when it does not
	/// parse as an int. A dragon value that is not a Hashtable becomes null.
	/// </summary>
	public ReinforcePlayerWithTierComponentData(List<TierComponentData> tiers, Hashtable data)
    {
        //name
        name = data.ContainsKey("name") ? data["name"].ToString() : string.Empty;
        //portrait
        portrait = data.ContainsKey("portrait") ? data["portrait"].ToString() : "0";
        //icon
        icon = data.ContainsKey("icon") ? data["icon"].ToString() : "0";
        //lord title
        if (data.ContainsKey("lord_title"))
        {
            int.TryParse(data["lord_title"].ToString(), out lordTitleId);
        }
        //acronym
        acronym = data.ContainsKey("acronym")? data["acronym"].ToString():string.Empty;
        //level
        level = data.ContainsKey("lord_level")? data["lord_level"].ToString() : "0";
        //troop
        amount = data.ContainsKey("amount")? data["amount"].ToString() : string.Empty;
        //dragon
        dragon = data.ContainsKey("dragon") ? data["dragon"] as Hashtable: null;

		this.tiers = tiers;
	}

	public ReinforcePlayerWithTierComponentData()
	{
	}
}
