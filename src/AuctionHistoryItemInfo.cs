/*
 * Holds one read-only history entry: its type, its time and text params keyed "0", "1" and so on.
 * The history popup builds one from each server entry and sorts them by HistoryTime.
 */
using System.Collections.Generic;

public class AuctionHistoryItemInfo
{
	private long _historyTime;

	private Dictionary<string, string> _historyParams;

	private AuctionHelper.AuctionHistoryType _historyType;

	public AuctionHelper.AuctionHistoryType HistoryType => _historyType;

	public long HistoryTime => _historyTime;

	public Dictionary<string, string> HistoryParams => _historyParams;

	public AuctionHistoryItemInfo(AuctionHelper.AuctionHistoryType historyType, long historyTime, Dictionary<string, string> historyParams)
	{
		_historyType = historyType;
		_historyTime = historyTime;
		_historyParams = historyParams;
	}
}
