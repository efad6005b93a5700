/*
 * Wraps one game setting as an id plus a raw string value, which is read back as text or parsed
 * into int, long or double on each access.
 */
using System.Globalization;

public class GameConfigInfo : IGameData
{
    private long _internalID;
    private string _id;
	private string _value;

    public GameConfigInfo(long internalID,
	    string id,
        string value)
    {
        _internalID = internalID;
        _id = id;
		_value = value;
    }
    public GameConfigInfo()
    {
    }

    public long InternalID
    {
        get { return _internalID; }
    }
    public string ID
    {
        get { return _id; }
    }
    public double Value
    {
        get { return GetDoublValue(); }
    }

	public string ValueString
	{
		get { return _value; }
	}
    public int ValueInt
    {
        get { return GetIntValue(); }
    }
    public long ValueLong
    {
        get { return GetLongValue(); }
    }

    public string Name
    {
        get { return "Configuration setting"; }
    }

    private int GetIntValue()
	{
		// int.TryParse and long.TryParse use the current culture and integer style, so "12.5"
		// gives 0 here while Value gives 12.5. Any failed parse yields 0, including the null value
		// left by the parameterless constructor.
		int value;
		int.TryParse(_value, out value);
		return value;
	}
	private double GetDoublValue()
	{
		double value;
		// double.TryParse uses the invariant culture, so the stored value is read with a period as
		// the decimal separator whatever the machine locale.
		double.TryParse(_value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
		return value;
    }
    private long GetLongValue()
    {
        long value;
        long.TryParse(_value, out value);
        return value;
    }
}
