/*
 * Holds one gem stack decoded from a server row keyed by "gem_id". Decode merges id, owner,
 * config, level, experience, quantity and the inlaid flag once CheckAndResetUpdateTime accepts the
 * time. GemType and SlotType are not stored on the row. Each read goes through Config to
 * ConfigManager's equipment gem table using ConfigId. A config id missing from that table makes
 * both fall back to their enum defaults.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A stack of gems a player owns ("user_gem"): its config, level and experience, how many, and
	/// whether it is set into equipment.
	/// </summary>
	public class GemData : BaseData
	{
		public struct Params
		{
			/// <summary>
			/// KEY is the table name; the other keys are row fields that Decode reads.
			/// </summary>
			public const string KEY = "user_gem";
			public const string GEM_ID = "gem_id";
			public const string UID = "uid";
			public const string CONFIG_ID = "config_id";
			public const string LEVEL = "level";
			public const string EXP = "exp";
			public const string QUANTITY = "quantity";
			public const string INLAID = "inlaid";
		}

		public long ID;
		public long uid;
		public long ConfigId;
		public long Level;
		public long Exp;
		public long Quantity;
		public bool Inlaid;

		/// <summary>
		/// The gem's config row.
		/// </summary>
		internal ConfigEquipmentGemInfo Config
		{
			// Looked up anew on every access, so it follows the current ConfigId.
			get { return ConfigManager.inst.DB_EquipmentGem.GetData(ConfigId); }
		}

		public GemConstant.GemType GemType
		{
			get
			{
				ConfigEquipmentGemInfo info = Config;
				// The config stores gemType as a raw value and it is cast here; a missing row
				// gives the default GemType.
				return info != null ? (GemConstant.GemType)info.gemType : default(GemConstant.GemType);
			}
		}

		/// <summary>
		/// The equipment slot the gem fits.
		/// </summary>
		public GemConstant.SlotType SlotType
		{
			get
			{
				ConfigEquipmentGemInfo info = Config;
				// A missing config row gives the default SlotType.
				return info != null ? info.slotType : default(GemConstant.SlotType);
			}
		}

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.GEM_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			// Each result is OR-ed, so Decode is true if any field changed.
			changed |= DatabaseTools.UpdateData(data, Params.GEM_ID, ref ID);
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref uid);
			changed |= DatabaseTools.UpdateData(data, Params.CONFIG_ID, ref ConfigId);
			changed |= DatabaseTools.UpdateData(data, Params.LEVEL, ref Level);
			changed |= DatabaseTools.UpdateData(data, Params.EXP, ref Exp);
			changed |= DatabaseTools.UpdateData(data, Params.QUANTITY, ref Quantity);
			changed |= DatabaseTools.UpdateData(data, Params.INLAID, ref Inlaid);
			return changed;
		}
	}
}
