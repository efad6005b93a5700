namespace DB
{
	/// <summary>
	/// What names a building slot of a city: the owner, the city and the building.
	/// </summary>
	public struct CityMapKey
	{
		public long uid;
		public long cityId;
		public long buildingId;
	}
}
