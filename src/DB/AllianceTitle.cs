namespace DB
{
	/// <summary>
	/// Alliance ranks, from candidates (Commoner, not yet accepted) up to the leader (Highlord, R5);
	/// the leader's title value is 6 (the alliance settings and diplomacy screens test title 6), and 5
	/// is the temporary high lord (AllianceRank.R2DISTRACT).
	/// </summary>
	public static class AllianceTitle
	{
		public const int Commoner = 0;
		public const int Vassal = 1;
		public const int Knight = 2;
		public const int Baron = 3;
		public const int Duke = 4;
		public const int Highlord = 6;

		/// <summary>
		/// The rank label: "R1" for a Vassal up to "R5" for the Highlord, "R0" for a candidate.
		/// </summary>
		public static string TitleToRank(long title)
		{
			return "R" + System.Math.Min(title, 5);
		}
	}
}
