/// <summary>Handler of a skill effect's events (SkillEffectPlayer.OnEvent).</summary>
public delegate void SkillEffectEventHandler(SkillEffectEvent.Type type, object param);
