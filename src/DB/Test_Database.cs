namespace DB
{
	/// <summary>
	/// The debug hook DBManager keeps for inspecting the tables; it holds no data of its own.
	/// </summary>
	public class Test_Database
	{
	}
}
