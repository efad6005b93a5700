/// <summary>
/// Requirement record with a target, type and ids, and a match flag that starts false and that
/// MatchRequirement only ever sets to true.
/// </summary>
public class BaseRequirement {

	public long Target;
	public QuestInfo.RequirementType RequirementType;
	private bool _isMatch = false;

	public bool IsMatch
	{
		get
		{
			return _isMatch;
		}
	}

	public string RequirementID{get;set;}
	public string StatKey{get;set;}

	public void MatchRequirement ()
	{
		_isMatch = true;
	}
}
