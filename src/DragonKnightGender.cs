/// <summary>
/// The dragon knight's gender, sent to the server as its number when summoning.
/// </summary>
public enum DragonKnightGender
{
    Male = 0,
    Female = 1,
}
