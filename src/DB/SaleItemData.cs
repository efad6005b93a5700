using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One item of the seven-day event store: its price, discount and how many are left to buy.
	/// </summary>
	public class SaleItemData
	{

		public long ItemId;
		public long MaxCount;
		public long Price;
		public float Discount;
		public long Remain;

		/// <summary>
		/// The price after the discount (a fraction off, e.g. 0.3 for 30% off).
		/// </summary>
		public int NowPrice
		{
			get { return (int)System.Math.Ceiling(Price * (1 - Discount)); }
		}
	}
}
