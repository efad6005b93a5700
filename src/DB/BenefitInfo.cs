using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One benefit (property) of the player with the share each source gives: the lord, research,
	/// buildings, artifacts, the alliance, and each item in use.
	/// </summary>
	public class BenefitInfo
	{
		public struct Params
		{
			public const string HERO = "hero";
			public const string RESEARCH = "research";
			public const string BUILDING = "building";
			public const string ARTIFACT = "artifact";
			public const string TITLE = "title";
			public const string ITEMS = "items";
			public const string OTHER = "other";
		}

		public BenefitItem hero = new BenefitItem();
		public BenefitItem research = new BenefitItem();
		public BenefitItem building = new BenefitItem();
		public BenefitItem artifact = new BenefitItem();
		/// <summary>
		/// What the player's kingdom title gives.
		/// </summary>
		public BenefitItem title = new BenefitItem();
		/// <summary>
		/// Items in use, each with the job that ends it.
		/// </summary>
		public BenefitItem[] items;
		/// <summary>
		/// What the player's alliance gives.
		/// </summary>
		internal BenefitItem alliance = new BenefitItem();
		BenefitItem _other = new BenefitItem();

		/// <summary>
		/// The sum of all shares.
		/// </summary>
		public float total
		{
			get
			{
				float sum = hero.value + research.value + building.value + artifact.value + title.value + alliance.value + _other.value;
				if (items != null)
				{
					for (int i = 0; i < items.Length; ++i)
						sum += items[i].value;
				}
				return sum;
			}
		}

		/// <summary>
		/// Reads the player's shares {"hero": v, "research": v, "building": v, "artifact": v, "title": v,
		/// "other": v, "items": {job id: v}}.
		/// </summary>
		internal bool DecodeUser(Hashtable data)
		{
			if (data == null)
				return false;
			DatabaseTools.UpdateData(data, Params.HERO, ref hero.value);
			DatabaseTools.UpdateData(data, Params.RESEARCH, ref research.value);
			DatabaseTools.UpdateData(data, Params.BUILDING, ref building.value);
			DatabaseTools.UpdateData(data, Params.ARTIFACT, ref artifact.value);
			DatabaseTools.UpdateData(data, Params.TITLE, ref title.value);
			DatabaseTools.UpdateData(data, Params.OTHER, ref _other.value);
			Hashtable itemTable = data[Params.ITEMS] as Hashtable;
			if (itemTable != null)
			{
				List<BenefitItem> list = new List<BenefitItem>();
				foreach (DictionaryEntry entry in itemTable)
				{
					BenefitItem item = new BenefitItem();
					DatabaseTools.UpdateData(entry.Key, ref item.arg);
					DatabaseTools.UpdateData(entry.Value, ref item.value);
					list.Add(item);
				}
				items = list.ToArray();
			}
			return true;
		}

		/// <summary>
		/// The alliance's share: a plain value.
		/// </summary>
		internal bool DecodeAlliance(object value)
		{
			return DatabaseTools.UpdateData(value, ref alliance.value);
		}
	}
}
