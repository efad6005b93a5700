/*
 * Base for quest rewards. The interface and base class supply empty icon, type name and value
 * text, zero value and a collected flag that Claim sets. The static CreateReward turns one quest's
 * config into an ordered display list of concrete rewards.
 */
using System;
using System.Collections.Generic;

public interface IQuestReward
{
    bool IsCollected();
    string GetRewardIconName();
    string GetRewardTypeName();
    string GetValueText();
    int GetValue();
    void Claim();
}

public class QuestReward : IQuestReward
{
	/// <summary>
	/// Set only by Claim; nothing in the base class resets it.
	/// </summary>
	protected bool _isCollected = false;
	
	public QuestReward()
	{
	}
	
	public virtual bool IsTexture
	{
		get
		{
			return false;
		}
	}
	
	public bool isCollected
	{
		get
		{
			return _isCollected;
		}
	}
	
	public virtual bool IsCollected()
	{
		return isCollected;
	}
	
	public virtual void Claim()
	{
		_isCollected = true;
	}

	public static List< QuestReward > CreateReward(long questId)
	{
		QuestInfo questInfo = ConfigManager.inst.DB_Quest.GetData(questId);

		List<QuestReward> rtn = new List<QuestReward>();
		// Only exactly zero hero XP is skipped; any other value adds an experience reward.
		if (questInfo.Hero_XP != 0)
			rtn.Add(new ExperienceReward(questInfo.Hero_XP));

        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(questInfo.Reward_ID_1);
        QuestReward qr = null;

        ItemStaticInfo item2 = ConfigManager.inst.DB_Items.GetItem(questInfo.Reward_ID_2);
        QuestReward qr2 = null;

        // Speedup items are added straight away, so they come before non-speedup items. Example:
        // item 1 plain and item 2 speedup gives XP, item 2, item 1.
        if (item != null){
            qr = new ConsumableReward(questInfo.Reward_ID_1, questInfo.Reward_Value_1);
            if (item.Type == ItemBag.ItemType.speedup)
            {
                rtn.Add(qr);
            }
            
        }

        
        if (item2 != null)
        {
            qr2 = new ConsumableReward(questInfo.Reward_ID_2, questInfo.Reward_Value_2);
            if (item2.Type == ItemBag.ItemType.speedup)
            {
                rtn.Add(qr2);
            }
        }

        // Adds the first item here only if the speedup branch did not already add it.
        if(qr!=null && rtn.IndexOf(qr) == -1)
        {
            rtn.Add(qr);
        }

        if (qr2 != null && rtn.IndexOf(qr2) == -1)
        {
            rtn.Add(qr2);
        }

		// Each payout below is added only when positive, in a fixed order: wood, food, ore,
		// silver, gold, alliance XP, fund, honor and power.
		if (questInfo.Wood_Payout > 0)
			rtn.Add(new ResourceReward(CityManager.ResourceTypes.WOOD, questInfo.Wood_Payout));
		
		if (questInfo.Food_Payout > 0)
			rtn.Add(new ResourceReward(CityManager.ResourceTypes.FOOD, questInfo.Food_Payout));
		
		if (questInfo.Ore_Payout > 0)
			rtn.Add(new ResourceReward(CityManager.ResourceTypes.ORE, questInfo.Ore_Payout));
		
		if (questInfo.Silver_Payout > 0 )
			rtn.Add(new SilverReward(questInfo.Silver_Payout));
		
		if (questInfo.Gold_PayOut > 0 )
			rtn.Add(new GoldReward(questInfo.Gold_PayOut));

        if (questInfo.Alliance_XP > 0)
            rtn.Add(new AllianceXPReward(questInfo.Alliance_XP));

        if (questInfo.Alliance_Fund > 0)
            rtn.Add(new AllianceFundReward(questInfo.Alliance_Fund));

        if (questInfo.Honor > 0)
            rtn.Add(new AllianceHonourReward(questInfo.Honor));

		if( questInfo.power > 0 )
			rtn.Add( new PowerReward( questInfo.power ) );
        
		return rtn;
	}

	public virtual string GetRewardIconName ()
	{
		return string.Empty;
	}

	public virtual string GetRewardTypeName ()
	{
		return string.Empty;
	}

	public virtual string GetValueText ()
	{
		return string.Empty;
	}

	public virtual int GetValue ()
	{
		return 0;
	}
}
