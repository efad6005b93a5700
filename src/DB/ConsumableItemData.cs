using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A stack of one consumable item the player owns ("user_consumable"): how many, how many are
	/// frozen and until when, and the batches still in their trading-hall sell cooldown.
	/// </summary>
	public class ConsumableItemData : BaseData
	{
		public struct Params
		{
			public const string KEY = "user_consumable";
			public const string ITEM_ID = "item_id";
			public const string QUANTITY = "quantity";
			public const string PROPERTIES = "properties";
			public const string FREEZE_QUANTITY = "freeze_quantity";
			public const string FREEZE_END_TIME = "freeze_end_time";
			public const string SELL_COOLDOWN = "sell_cooldown";
		}

		/// <summary>
		/// The item's config id.
		/// </summary>
		public long internalId;
		public long quantity;
		/// <summary>
		/// Extra ids the stack carries, e.g. one treasure map id per map owned.
		/// </summary>
		public List<long> properties = new List<long>();
		public long FreezeQuantity;
		long _freezeEndTime;

		public ConsumableItemData()
		{
		}

		/// <summary>
		/// An empty stack of the item, for screens that list items the player may not own.
		/// </summary>
		public ConsumableItemData(long internalId)
		{
			this.internalId = internalId;
		}

		/// <summary>
		/// Set by the client while the stack is shown as new.
		/// </summary>
		public bool isNew;

		/// <summary>
		/// Whether the last update raised the quantity.
		/// </summary>
		public bool IsIncrease;

		/// <summary>
		/// Batches sold to the trading hall that are still cooling down: end time to count.
		/// </summary>
		public List<KeyValuePair<long, long>> SellCooldownTimeList = new List<KeyValuePair<long, long>>();

		public bool IsFreeze
		{
			get { return FreezeQuantity > 0 && _freezeEndTime > NetServerTime.inst.ServerTimestamp; }
		}

		/// <summary>
		/// The line telling how long the frozen part stays frozen.
		/// </summary>
		public string FreezeHint
		{
			get
			{
				long left = _freezeEndTime - NetServerTime.inst.ServerTimestamp;
				return Utils.XLAT("item_freeze_hint") + " " + Utils.FormatTime(left > 0 ? left : 0, false, false, true);
			}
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
			changed |= DatabaseTools.UpdateData(data, Params.ITEM_ID, ref internalId);
			long oldQuantity = quantity;
			changed |= DatabaseTools.UpdateData(data, Params.QUANTITY, ref quantity);
			IsIncrease = quantity > oldQuantity;
			changed |= DatabaseTools.UpdateList(data, Params.PROPERTIES, properties);
			changed |= DatabaseTools.UpdateData(data, Params.FREEZE_QUANTITY, ref FreezeQuantity);
			changed |= DatabaseTools.UpdateData(data, Params.FREEZE_END_TIME, ref _freezeEndTime);
			Hashtable cooldown = data[Params.SELL_COOLDOWN] as Hashtable;
			if (cooldown != null)
			{
				SellCooldownTimeList.Clear();
				foreach (DictionaryEntry entry in cooldown)
				{
					long endTime;
					long count;
					if (DatabaseTools.UpdateData(entry.Key, out endTime) && DatabaseTools.UpdateData(entry.Value, out count))
						SellCooldownTimeList.Add(new KeyValuePair<long, long>(endTime, count));
				}
				SellCooldownTimeList.Sort((a, b) => a.Key.CompareTo(b.Key));
				changed = true;
			}
			return changed;
		}
	}
}
