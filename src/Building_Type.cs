/// <summary>
/// Alliance building kind: the "type" column of the alliance building table.
/// </summary>
public enum Building_Type
{
    Fortress = 0,
    WatchTower = 1,
    Warehouse = 2,
    Farm = 3,
    Sawmill = 4,
    Mine = 5,
    SilverMine = 6,
    Portal = 7,
    Hospital = 8,
    Dragon = 9,
    Valhalla = 10,
}
