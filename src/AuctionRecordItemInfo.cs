/// <summary>
/// One finished lot with its winner, price and time. A positive itemArtifactId marks an artifact.
/// </summary>
public class AuctionRecordItemInfo
{
	public long itemId;

	public long itemArtifactId;

	public long itemCount;

	public long itemWinTime;

	public long itemWinPrice;

	public string winerName;

	public bool IsArtifact => itemArtifactId > 0;
}
