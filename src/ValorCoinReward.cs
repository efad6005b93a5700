/// <summary>
/// Valor coin reward stored as a long and shown as a plain integer. The icon path comes from the
/// ValhallaPayload singleton and the type name is localized.
/// </summary>
public class ValorCoinReward : QuestReward
{
    public readonly long _value;

    public ValorCoinReward( long value )
    {
        _value = value;
    }

    public int activeValue
    {
        get
        {
            // Both activeValue and GetValue use this cast, so any amount beyond int range loses
            // its value in both the number and the text.
            return ( int )_value;
        }
    }

    public override bool IsTexture
    {
        get
        {
            return true;
        }
    }

    public override int GetValue()
    {
        return ( int )_value;
    }

    public override void Claim()
    {
        base.Claim();
    }

    public override string GetRewardIconName()
    {
        // Read on every call, so the icon follows whatever path the payload holds at display time.
        string path = ValhallaPayload.Instance.ValorCoinImagePath;
        return path;
    }

    public override string GetRewardTypeName()
    {
        return I2.Loc.ScriptLocalization.Get( "alliance_valor_coin", true );
    }

    public override string GetValueText()
    {
        return activeValue.ToString();
    }
}
