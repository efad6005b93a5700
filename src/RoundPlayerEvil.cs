/// <summary>
/// Evil-camp player that reports Camp.Evil, which attribute calculations receive as their isEvil
/// flag. It registers seven Evil guard states, including a death-end state the Moral side lacks,
/// and its Shutdown does nothing.
/// </summary>
public class RoundPlayerEvil : RoundPlayer
{
	public RoundPlayerEvil ()
	{
        
    }

	public override void Shutdown ()
	{
	
	}
    
    public override Camp PlayerCamp {
        get {
            return Camp.Evil;
        }
    }
    
    public override void InitializeStateMachine ()
    {
        StateMacine.AddState (new GuardStateIdleEvil (this));
        StateMacine.AddState (new GuardStateDeathEvil (this));
		StateMacine.AddState (new GuardStateDeathEndEvil (this));
        StateMacine.AddState (new GuardStateAttackEvil (this));
        StateMacine.AddState (new GuardStateUnderAttackEvil (this));
        StateMacine.AddState (new GuardStateSpellEvil (this));
        StateMacine.AddState (new GuardStateEnhanceEvil (this));
    }
}
