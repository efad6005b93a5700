namespace DB
{
	/// <summary>
	/// What names a mutual-aid request: the member and the goods group.
	/// </summary>
	public struct MarketPlaceDataKey
	{
		public long Uid;
		public long GroupId;

		public MarketPlaceDataKey(long uid, long groupId)
		{
			Uid = uid;
			GroupId = groupId;
		}
	}
}
