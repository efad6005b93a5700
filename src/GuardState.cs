using UnityEngine;

/// <summary>
/// One state of a dragon knight battle player. A state plays its animation and runs for a set
/// time; the attack and spell states mark the hit and the end of the action for the battle
/// (Hit/SpellHit and Finish packets), the others go back to idle (or to death) when done.
/// </summary>
public abstract class GuardState
{
    public const string IDLE = "guard_idle";
    public const string ATTACK = "guard_attack";
    public const string SPELL = "guard_spell";
    public const string UNDER_ATTACK = "guard_under_attack";
    public const string ENHANCE = "guard_enhance";
    public const string DEATH = "guard_death";
    public const string DEATH_END = "guard_death_end";

    protected RoundPlayer Owner;
    protected float Elapsed;

    protected GuardState(RoundPlayer owner)
    {
        Owner = owner;
    }

    public abstract string Name { get; }

    public virtual void Enter(object param)
    {
        Elapsed = 0f;
    }

    public virtual void Process()
    {
        Elapsed += Time.deltaTime;
    }

    public virtual void Exit()
    {
    }

    protected void PlayAnimation(string clip)
    {
        if (Owner.Animation != null)
            Owner.Animation.CrossFade(clip);
    }

    protected void SendPacket(DragonKnightPacket.PacketType type)
    {
        BattleManager.Instance.SendPacket(new DragonKnightPacket(type, Owner.PlayerId));
    }

    protected void ToIdleOrDeath()
    {
        Owner.StateMacine.SetState(Owner.IsDead ? DEATH : IDLE);
    }
}
