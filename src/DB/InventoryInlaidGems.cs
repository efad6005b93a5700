using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// The gems set into one piece of equipment: their ids, and the gem rows themselves once loaded so
	/// they can be written out with the piece.
	/// </summary>
	public class InventoryInlaidGems
	{
		public struct Params
		{
		}


		public List<long> gemIds = new List<long>();
		public List<GemData> gems;

		/// <summary>
		/// The gem rows of the set gems that the gem table holds.
		/// </summary>
		public List<GemData> GetAllGemData()
		{
			if (gems != null)
				return gems;
			List<GemData> result = new List<GemData>();
			for (int i = 0; i < gemIds.Count; ++i)
			{
				GemData gem = DBManager.inst.DB_Gems.Get(gemIds[i]);
				if (gem != null)
					result.Add(gem);
			}
			return result;
		}

		/// <summary>
		/// Copies the gem rows in, so they travel with the piece (e.g. into a saved battle log).
		/// </summary>
		public void LoadAllGems()
		{
			gems = null;
			gems = GetAllGemData();
		}

		internal bool Decode(ArrayList gemIds)
		{
			if (gemIds == null)
				return false;

			bool changed = false;
			this.gemIds.Clear();
			gems = null;
			for (int i = 0; i < gemIds.Count; ++i)
			{
				long gemId;
				if (DatabaseTools.UpdateData(gemIds[i], out gemId))
					this.gemIds.Add(gemId);
			}
			changed = true;
			return changed;
		}
	}
}
