namespace GemConstant
{
    /// <summary>
    /// What a gem can be set into ("slot_type" of the gem table): lord equipment, dragon knight
    /// equipment, dragon emblems.
    /// </summary>
    public enum SlotType
    {
        none = 0,
        lord = 1,
        dragon_knight = 2,
        dragon_emblem = 3,
    }

    /// <summary>
    /// A gem's kind ("gem_type" of the gem table, 1-10): the nine gem colours an equipment gem slot
    /// may ask for, and the experience gem that is only fed to other gems.
    /// </summary>
    public enum GemType
    {
        none = 0,
        None = none,
        gem_1 = 1,
        gem_2 = 2,
        gem_3 = 3,
        gem_4 = 4,
        gem_5 = 5,
        gem_6 = 6,
        gem_7 = 7,
        gem_8 = 8,
        gem_9 = 9,
        EXP = 10,
    }

    /// <summary>
    /// Names of gem kinds used when sorting gems to feed.
    /// </summary>
    public static class Type
    {
        /// <summary>
        /// The experience ("roguelike") gem.
        /// </summary>
        public const GemType ROGUELIKE = GemType.EXP;
    }
}
