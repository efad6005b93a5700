/*
 * Holds one subscription row and refreshes it from a Hashtable payload. The owning store keys it
 * by the value GetKey reads from "subscription_id".
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A subscription of the player ("subscription").
	/// </summary>
	public class SubscriptionData : BaseData
	{
		public struct Params
		{
			public const string SUBSCRIPTION_ID = "subscription_id";
			public const string UID = "uid";
			public const string PRODUCT_ID = "product_id";
			public const string EXPIRATION_DATE = "expiration_date";
		}

		public long SubscriptionId;
		public long Uid;
		/// <summary>
		/// Starts empty rather than null, so readers get a string even before the first decode.
		/// </summary>
		public string ProductId = string.Empty;
		public long ExpirationDate;

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.SUBSCRIPTION_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			// Because |= does not short-circuit, every field update is tried even after one
			// reports a change. The result is true when any one of them did.
			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.SUBSCRIPTION_ID, ref SubscriptionId);
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref Uid);
			changed |= DatabaseTools.UpdateData(data, Params.PRODUCT_ID, ref ProductId);
			changed |= DatabaseTools.UpdateData(data, Params.EXPIRATION_DATE, ref ExpirationDate);
			return changed;
		}
	}
}
