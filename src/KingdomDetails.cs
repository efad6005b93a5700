/// <summary>
/// Namespace of the kingdom detail views; the building config imports it.
/// </summary>
namespace KingdomDetails
{
}
