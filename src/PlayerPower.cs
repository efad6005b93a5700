/// <summary>
/// Holds no state; its constructor and all three methods have empty bodies.
/// </summary>
public class PlayerPower
{
    public PlayerPower()
    {
    }
    public void Init()
    {
    }
    private void InitListeners()
    {
    }
    public void InitCityDelegates()
    {
    }
}
