/// <summary>
/// Merlin tower constants: the buff store item types (the "type" column of the tower shop).
/// </summary>
public static class MerlinTower
{
    public static class MBenefitType
    {
        public const int DirectlyUse = (int)MerlinTowerBenefitItemRender.BenefitType.DirectlyUse;
        public const int Capacity = (int)MerlinTowerBenefitItemRender.BenefitType.MarchCapacity;
    }
}
