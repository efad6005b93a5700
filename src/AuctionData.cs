/*
 * Holds one auction result: its type, a gold amount and the item list passed to the constructor.
 * Only the gold amount can be changed after construction.
 */
using System.Collections.Generic;

public class AuctionData
{
	private long _returnGoldAmount;

	private AuctionHelper.AuctionType _auctionType;

	private List<AuctionItemInfo> _auctionItemInfoList;

	public long ReturnGoldAmount
	{
		get
		{
			return _returnGoldAmount;
		}
		set
		{
			_returnGoldAmount = value;
		}
	}

	public AuctionHelper.AuctionType AuctionType => _auctionType;

	public List<AuctionItemInfo> AuctionItemInfoList
	{
		get
		{
			// The constructor may store null; the getter then swaps in an empty list, so callers
			// never receive null.
			if (_auctionItemInfoList == null)
			{
				_auctionItemInfoList = new List<AuctionItemInfo>();
			}
			return _auctionItemInfoList;
		}
	}

	public AuctionData(AuctionHelper.AuctionType auctionType, long returnGoldAmount, List<AuctionItemInfo> auctionItemInfoList)
	{
		_auctionType = auctionType;
		_returnGoldAmount = returnGoldAmount;
		_auctionItemInfoList = auctionItemInfoList;
	}
}
