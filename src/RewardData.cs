using System.Collections.Generic;

/// <summary>
/// The reward attached to a mail or report, as read back from its JSON: item id to count, and gold.
/// </summary>
public class RewardData
{
	public Dictionary<string, int> item;
	public long gold;
}
