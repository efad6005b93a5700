/*
 * Event kinds a SkillEffectPlayer raises: start, end, and end of the source animation.
 */
using System;

public class SkillEffectEvent
{
    public enum Type
    {
        OnStart = 0,
        OnEnd,
        OnSourceActionEnd
    }
}
