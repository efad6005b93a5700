/// <summary>
/// Names of the key fields that config tables hand to ConfigParse.Parse.
/// </summary>
public static class CONFIG_NAME
{
    public const string ID = "ID";
    public const string id = "id";
}
