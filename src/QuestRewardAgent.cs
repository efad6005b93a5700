/*
 * Builds the reward list for a quest id and sums it up for display: which of food, wood, ore and
 * silver appear, which resource reward is largest and which icon name goes with it. The
 * constructor runs InitMaxReward, so the list is built and every flag is set at construction.
 * Nothing here changes them afterwards.
 */
using System.Collections.Generic;


using UnityEngine;
using DB;
using UI;




public class QuestRewardAgent
{
	private List<QuestReward> _rewards;
	private string _maxResouceIcon = string.Empty;
	private bool foodRewardMax = false;
	private bool woodRewardMax = false;
	private bool oreRewardMax = false;
	private bool sliverRewardMax = false;
	private bool hadFoodReward = false;
	private bool hadWoodReward = false;
	private bool hadOreReward = false;
	private bool hadSilverReward = false;
	private string _silverIcon = string.Empty;
	private CityManager.ResourceTypes _maxResourceType;
	private int _maxRewardCount;
	private int _silverRewardCount;

	private long questId;


	public QuestRewardAgent (long questId)
	{
		this.questId = questId;
		InitMaxReward ();
	}

	public int SilverRewardCount{get{return this._silverRewardCount;}}

	public string SilverIcon{get{return this._silverIcon;}}
	public int MaxRewardCount{get{return this._maxRewardCount;}}

	public string MaxResouceIcon{get{return this._maxResouceIcon;}}
	private QuestData2 Quest
	{
		get
		{
			return DBManager.inst.DB_Quest.Get(questId);
		}
	}

	private TimerQuestData TimeQuest
	{
		get
		{
			return DBManager.inst.DB_Local_TimerQuest.Get(questId);
		}
	}

	public CityManager.ResourceTypes MaxResourceType {get{ return this._maxResourceType;}}

	public List<QuestReward> Rewards 
	{
		get 
		{
			long _questId = questId;
			// Cached after the first build. An id found only in the timer-quest store is swapped
			// for that quest's internalId before CreateReward.
			if (_rewards == null)
			{
				if (Quest == null && TimeQuest != null)
				{
					_questId = TimeQuest.internalId;
				}
				_rewards = QuestReward.CreateReward (_questId);
			}
			
			return _rewards;
		}
	}
	private void InitMaxReward()
	{
		foreach (QuestReward reward in Rewards)
		{
			if (reward is ResourceReward)
			{
				ResourceReward r = reward as ResourceReward;	
				// Strict comparison keeps the first of equal values, so food 500, wood 800 and ore
				// 800 give wood as the maximum with count 800. A value not above zero never sets
				// the type, which then keeps its default.
				if(this._maxRewardCount<r.value){
					this._maxRewardCount = r.value;
					this._maxResourceType = r.type;
				}
				switch (r.type)
				{
					case CityManager.ResourceTypes.FOOD :
						hadFoodReward = true;
						break;
					case CityManager.ResourceTypes.WOOD :
						hadWoodReward = true;
						break;
					case CityManager.ResourceTypes.ORE :
						hadOreReward = true;
						break;
				}  
			}else if(reward is SilverReward){
				hadSilverReward = true;
				_silverRewardCount = reward.GetValue();
				_silverIcon = "silverboost";
			}
		}

		this.foodRewardMax = false;
		this.woodRewardMax = false;
		this.oreRewardMax = false;
		this.sliverRewardMax = false;
		// Only the type picked above sets an icon; if it matches no case, MaxResouceIcon stays
		// empty and all four max flags stay false.
		switch(this._maxResourceType){
			case CityManager.ResourceTypes.FOOD:
				this.foodRewardMax = true;
				this._maxResouceIcon = "foodboost";
				break;
			case CityManager.ResourceTypes.WOOD:
				this._maxResouceIcon = "woodboost";
				this.woodRewardMax = true;
				
				break;
			case CityManager.ResourceTypes.ORE:
				this._maxResouceIcon = "oreboost";
				this.oreRewardMax = true;
				
				break;
			case CityManager.ResourceTypes.SILVER:
				this._maxResouceIcon = "silverboost";
				this.sliverRewardMax = true;
				
				break;
		}
		
	}

	public bool HadFoodReward()
	{
		return hadFoodReward;
	}
	public bool HadWoodReward()
	{
		return hadWoodReward;
	}
	public bool HadOreReward()
	{
		return hadOreReward;
	}
	public bool HadSilverReward()
	{
		return hadSilverReward;
	}
	
	public bool FoodRewardMax()
	{
		return foodRewardMax;
	}
	public bool WoodRewardMax()
	{
		return woodRewardMax;
	}
	public bool OreRewardMax()
	{
		return oreRewardMax;
	}
	public bool SilverRewardMax()
	{
		return  sliverRewardMax;
	}
	
}
