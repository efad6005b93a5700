/// <summary>A condition of an A/B test case, made from the server's value for that case.</summary>
public interface IABCondition
{
    void Parse(object source);
}
