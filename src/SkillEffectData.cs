/*
 * Settings for one skill effect. Event ids of -1 mean unset, and a time of -1 means untimed.
 */
using UnityEngine;

public class SkillEffectData
{
    public string animation;
    public string sourceVfx;
    public string targetVfx;
    public int sourceEventId = -1;
    public int targetEventId = -1;
    public bool faceTarget = true;
    public float time = -1.0f;
}
