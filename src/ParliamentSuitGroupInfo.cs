/// <summary>
/// Holds one suit group row with four need-count thresholds and four Benefits values; the Benefits
/// are read through the custom parse path that ConfigAttribute marks with CustomType Benefits. Name
/// localizes the name key through I2 Localization's ScriptLocalization.Get on each read.
/// AllSuitRequirement and AllSuitBenefit gather the fields into arrays where index 0 to 3 matches
/// suffix 1 to 4, so index i of both refers to the same tier. Both arrays are built on first access
/// and cached, so later field changes are not seen and every caller receives the same array
/// instance.
/// </summary>
public class ParliamentSuitGroupInfo
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string id;

    [ConfigAttribute(Name = "name")]
    public string name;

    [ConfigAttribute(Name = "suit_need_count_1")]
    public int suitNeedCount1;

    [ConfigAttribute(Name = "suit_need_count_2")]
    public int suitNeedCount2;

    [ConfigAttribute(Name = "suit_need_count_3")]
    public int suitNeedCount3;

    [ConfigAttribute(Name = "suit_need_count_4")]
    public int suitNeedCount4;

    [ConfigAttribute(Name = "SuitBenefits1", CustomParse = true, CustomType = typeof(Benefits))]
    public Benefits suitBenefits1;

    [ConfigAttribute(Name = "SuitBenefits2", CustomParse = true, CustomType = typeof(Benefits))]
    public Benefits suitBenefits2;

    [ConfigAttribute(Name = "SuitBenefits3", CustomParse = true, CustomType = typeof(Benefits))]
    public Benefits suitBenefits3;

    [ConfigAttribute(Name = "SuitBenefits4", CustomParse = true, CustomType = typeof(Benefits))]
    public Benefits suitBenefits4;

    public string Name
    {
        get
        {

            return I2.Loc.ScriptLocalization.Get(this.name, true);
        }
    }


    private int[] _AllSuitRequirement;
    public int[] AllSuitRequirement
    {
        get
        {
            if (this._AllSuitRequirement == null)
            {
                this._AllSuitRequirement = new int[] { suitNeedCount1, suitNeedCount2, suitNeedCount3, suitNeedCount4 };
            }
            return this._AllSuitRequirement;
        }
    }

    private Benefits[] _AllSuitBenefit;
    public Benefits[] AllSuitBenefit
    {
        get
        {
            if (this._AllSuitBenefit == null)
            {
                this._AllSuitBenefit = new Benefits[] { suitBenefits1, suitBenefits2, suitBenefits3, suitBenefits4 };
            }
            return this._AllSuitBenefit;
        }
    }


}
