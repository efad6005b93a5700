using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One piece of equipment in a bag ("user_inventory" for the lord, "dragon_knight_inventory" for
	/// the dragon knight): its owner, config, enhancement, whether it is worn, the gems set into it,
	/// and its freeze and trading-hall state.
	/// </summary>
	public class InventoryItemData : BaseData
	{
		public struct Params
		{
			public const string UID = "uid";
			public const string ITEM_ID = "item_id";
			public const string EQUIPMENT_ID = "equipment_id";
			public const string ENHANCED = "enhanced";
			public const string EQUIPPED = "equipped";
			public const string IN_SALE = "in_sale";
			public const string SELL_COOLDOWN_TIME = "sell_cooldown_time";
			public const string FREEZE_END_TIME = "freeze_end_time";
			public const string GEMS = "gems";
		}

		/// <summary>
		/// What names a piece: its owner and its own id.
		/// </summary>
		public struct Identifier
		{
			public long uid;
			public long itemId;
		}

		public long uid;
		/// <summary>
		/// The piece's own id.
		/// </summary>
		public long itemId;
		/// <summary>
		/// The equipment's config id.
		/// </summary>
		public long internalId;
		public long enhanced;
		public bool isEquipped;
		public bool InSale;
		public long SellCooldownTime;
		long _freezeEndTime;

		public BagType bagType = BagType.None;
		public InventoryInlaidGems inlaidGems = new InventoryInlaidGems();

		public Identifier identifier
		{
			get
			{
				Identifier id = new Identifier();
				id.uid = uid;
				id.itemId = itemId;
				return id;
			}
		}

		/// <summary>
		/// The equipment's config row.
		/// </summary>
		public ConfigEquipmentMainInfo equipment
		{
			get { return ConfigManager.inst.GetEquipmentMain(bagType).GetData(internalId); }
		}

		public bool IsFreeze
		{
			get { return _freezeEndTime > NetServerTime.inst.ServerTimestamp; }
		}

		/// <summary>
		/// Time left frozen, formatted.
		/// </summary>
		public string FreezeTime
		{
			get
			{
				long left = _freezeEndTime - NetServerTime.inst.ServerTimestamp;
				return Utils.FormatTime((int)(left > 0 ? left : 0), false, false, true);
			}
		}

		/// <summary>
		/// The line telling how long the piece stays frozen.
		/// </summary>
		public string FreezeHint
		{
			get { return Utils.XLAT("item_freeze_hint") + " " + FreezeTime; }
		}

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.ITEM_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref uid);
			changed |= DatabaseTools.UpdateData(data, Params.ITEM_ID, ref itemId);
			changed |= DatabaseTools.UpdateData(data, Params.EQUIPMENT_ID, ref internalId);
			changed |= DatabaseTools.UpdateData(data, Params.ENHANCED, ref enhanced);
			changed |= DatabaseTools.UpdateData(data, Params.EQUIPPED, ref isEquipped);
			changed |= DatabaseTools.UpdateData(data, Params.IN_SALE, ref InSale);
			changed |= DatabaseTools.UpdateData(data, Params.SELL_COOLDOWN_TIME, ref SellCooldownTime);
			changed |= DatabaseTools.UpdateData(data, Params.FREEZE_END_TIME, ref _freezeEndTime);
			if (data.ContainsKey(Params.GEMS))
				changed |= inlaidGems.Decode(data[Params.GEMS] as ArrayList);
			return changed;
		}
	}
}
