/// <summary>
/// Server error numbers ("errno" of a failed reply) that the client tells apart by name.
/// </summary>
public enum NetServerErrorCode
{
    /// <summary>The target is no longer on its tile (the march screens refresh the block on it).</summary>
    world_encounter_already_moved = 1200080,
}
