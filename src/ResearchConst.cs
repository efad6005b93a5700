using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Constants of the research tree screen.
/// </summary>
public static class ResearchConst
{
    /// <summary>
    /// Localization prefix of each research tree, by tree number minus one; the tree's title is
    /// the prefix plus "name".
    /// </summary>
    public static readonly string[] RESEARCH_TREE_KEY_PREFIXS =
    {
        "research_tree_economy_",
        "research_tree_military_",
        "research_tree_defense_",
        "research_tree_hero_",
        "research_tree_advanced_",
    };

    /// <summary>
    /// The four neighbours of a grid point, as half steps of the grid (where the middle of a
    /// connecting line lies): right, up, left, down, so opposite directions are two apart.
    /// </summary>
    public static readonly List<Vector2> Direction = new List<Vector2>
    {
        new Vector2(0.5f, 0f),
        new Vector2(0f, 0.5f),
        new Vector2(-0.5f, 0f),
        new Vector2(0f, -0.5f),
    };
}
