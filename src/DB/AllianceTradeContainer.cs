using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// An alliance's open resource trades ("alliance_trade"), kept as the server sends them, keyed
	/// by the trading member's uid. Rows carry their alliance id and are routed to that alliance.
	/// </summary>
	public class AllianceTradeContainer
	{
		public struct Params
		{
			public const string ALLIANCE_ID = "alliance_id";
			public const string UID = "uid";
		}

		internal Dictionary<long, Hashtable> datas = new Dictionary<long, Hashtable>();

		static AllianceTradeContainer Of(Hashtable row)
		{
			long allianceId = 0;
			DatabaseTools.UpdateData(row, Params.ALLIANCE_ID, ref allianceId);
			AllianceData alliance = DBManager.inst.DB_Alliance.Get(allianceId);
			return alliance != null ? alliance.trades : null;
		}

		public static void UpdateDatas(object orgDatas, long updateTime)
		{
			ArrayList list = orgDatas as ArrayList;
			if (list == null)
				return;
			for (int i = 0; i < list.Count; ++i)
			{
				Hashtable row = list[i] as Hashtable;
				AllianceTradeContainer container = Of(row);
				long uid = DatabaseTools.GetKey(row, Params.UID);
				if (container != null && uid != 0)
					container.datas[uid] = row;
			}
		}

		/// <summary>
		/// The "del" list holds {"alliance_id", "uid"} rows.
		/// </summary>
		public static void RemoveDatas(object orgDatas, long updateTime)
		{
			ArrayList list = orgDatas as ArrayList;
			if (list == null)
				return;
			for (int i = 0; i < list.Count; ++i)
			{
				Hashtable row = list[i] as Hashtable;
				AllianceTradeContainer container = Of(row);
				if (container != null)
					container.datas.Remove(DatabaseTools.GetKey(row, Params.UID));
			}
		}
	}
}
