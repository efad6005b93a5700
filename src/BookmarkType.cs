/// <summary>
/// Kind of a map bookmark, as the bookmark's "type" number: the create screen's toggles follow
/// this order.
/// </summary>
public enum BookmarkType
{
    location = 0,
    fav = 1,
    camp = 2
}
