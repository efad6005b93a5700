namespace Hospital
{
    /// <summary>
    /// The server actions that dismiss wounded troops from each hospital (city, alliance, kingdom).
    /// ChatMessageManager imports this namespace.
    /// </summary>
    public static class HospitalConst
    {
        public const string CITY_DISMISS = "City:dismissHospitalTroops";
        public const string ALLIANCE_DISMISS = "Alliance:dismissHospitalTroops";
        public const string KINGDOM_DISMISS = "city:dismissKingdomHospitalTroops";
    }
}
