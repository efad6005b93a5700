/// <summary>
/// The lord's active skills as the talent screens read them.
/// </summary>
public static class HeroSkills
{
    /// <summary>
    /// One active skill: the job of its current run (0 when none) and when it stops working.
    /// Made from the hero data's skill record.
    /// </summary>
    public class Skill
    {
        public long jobId;
        public long activeTime;

        public static implicit operator Skill(DB.HeroData.SkillData data)
        {
            if (data == null)
                return null;
            return new Skill { jobId = data.jobId, activeTime = data.activeTime };
        }
    }
}
