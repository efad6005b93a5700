namespace DB
{
	/// <summary>
	/// What names an alliance store stock: the alliance and the shop item.
	/// </summary>
	public struct AllianceStoreDataKey
	{
		public long allianceId;
		public long itemId;

		public AllianceStoreDataKey(long allianceId, long itemId)
		{
			this.allianceId = allianceId;
			this.itemId = itemId;
		}
	}
}
