namespace DB
{
	/// <summary>
	/// What names an alliance store stock: the alliance, the shop item and the store it is in
	/// ("default" for the honor store, "hallvalor" for the hall of valor's).
	/// </summary>
	public struct AllianceStoreDataKey
	{
		public long allianceId;
		public long itemId;
		public string type;

		public AllianceStoreDataKey(long allianceId, long itemId, string type)
		{
			this.allianceId = allianceId;
			this.itemId = itemId;
			this.type = type;
		}
	}
}
