/// <summary>
/// Alliance buildings an alliance war is fought over, numbered as the "type" column of the alliance
/// building table (0 fortress, 1 turret).
/// </summary>
public enum StaticAssemblyType
{
    FORTRESS = 0,
    TURRET_1 = 1,
}
