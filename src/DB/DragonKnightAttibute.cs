namespace DB
{
	/// <summary>
	/// The attributes of the dragon knight.
	/// </summary>
	public static class DragonKnightAttibute
	{
		public enum Type
		{
			None,
			Strong,
			Intelligence,
			Constitution,
			Armor,
			Damge,
			MagiceDamge,
			Defense,
			Health,
			MP,
			Speed,
			Rebund,
			HPEff,
			MPEff,
			StaminaEff
		}
	}
}
