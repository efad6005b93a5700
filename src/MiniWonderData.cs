/*
 * Plain data holder for one mini wonder level: its ids, prefab, city-level range, and three
 * benefit id/value pairs each for the owner and the alliance.
 */
using UnityEngine;

public class MiniWonderData
{
    public long InternalId;
    public string ID;
    public int Level;
    public string Prefab;
    public int MinCityLevel;
    public int MaxCityLevel;
    public int[] BenefitId = new int[3];
    public double[] BenefitValue = new double[3];
    public int[] AllianceBenefitId = new int[3];
    public double[] AllianceBenefitValue = new double[3];
}
