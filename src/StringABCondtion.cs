/// <summary>
/// Holds an A/B case's raw value; ConditionValue casts it to string and throws when the value is
/// not a string.
/// </summary>
public class StringABCondtion : IABCondition 
{
	private object data;

	public StringABCondtion (object source)
	{
		data = source;
	}

	public void Parse (object source)
	{
		data = source;
	}

	public string ConditionValue ()
	{
		return (string)data;
	}
}
