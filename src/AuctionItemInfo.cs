/// <summary>
/// Mutable fields for one auction lot. IsArtifact is true only for a positive itemArtifactId, so
/// zero counts as non-artifact.
/// </summary>
public class AuctionItemInfo
{
	public long itemIndex;

	public long itemId;

	public long itemCount;

	public long itemRemainedTime;

	public long itemServerType;

	public long itemCurrentPrice;

	public long itemFeePrice;

	public long itemYourBidPrice;

	public long itemMinAddAmount;

	public long itemArtifactId;

	public bool isYourBiddingPrice;

	public AuctionHelper.AuctionType auctionType;

	public bool IsArtifact => itemArtifactId > 0;
}
