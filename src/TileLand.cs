/// <summary>
/// Namespace of the land tiles of the pit map; the pit game data imports it.
/// </summary>
namespace TileLand
{
}
