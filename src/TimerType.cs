/// <summary>
/// What a timer bar counts down; TIMER_NONE (the default) is no timer.
/// </summary>
public enum TimerType
{
    TIMER_NONE = 0,
    TIMER_CONSTRUCT,
    TIMER_UPGRADE,
    TIMER_DESTRUCT,
    TIMER_TRAIN,
    TIMER_HEAL,
    TIMER_RESEARCH,
    TIMER_FORGE,
    TIMER_DK_FORGE,
    TIMER_TRAP_BUILD,
    TIMER_TRAP_TIMER_TRIANLING,
    TIMER_TRAP_UPGRADE_TROOPS,
}
