/*
 * Plays an opponent's death animation and sound on entry, and one second later moves the state
 * machine to the death-end state.
 */
using UnityEngine;

/// <summary>
/// An opponent dies (death animation), then disappears.
/// </summary>
public class GuardStateDeathEvil : GuardState
{
    public GuardStateDeathEvil(RoundPlayer owner) : base(owner)
    {
    }

    public override string Name
    {
        get { return DEATH; }
    }

    public override void Enter(object param)
    {
        base.Enter(param);
        PlayAnimation("Death");
        AudioManager.Instance.PlaySound("sfx_dragon_knight_monster_death");
    }

    public override void Process()
    {
        base.Process();
        // The one-second wait is counted from Enter, so it holds whatever length the Death clip
        // has.
        if (Elapsed >= 1.0f)
            Owner.StateMacine.SetState(DEATH_END);
    }
}
