/// <summary>
/// The dragon skill screen's containers under the name the screen uses: one skill group of a type
/// (DragonSkillContainer).
/// </summary>
public class SkillContainer : DragonSkillContainer
{
}
