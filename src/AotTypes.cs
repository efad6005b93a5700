using System.Collections.Generic;

/// <summary>
/// Instances of generic types that ahead-of-time compiled builds must keep; GameEngine touches
/// them once so their code is generated.
/// </summary>
public static class AotTypes
{
    public static readonly Dictionary<long, int> _unused1 = new Dictionary<long, int>();
    public static readonly Dictionary<string, long> _unused2 = new Dictionary<string, long>();
    public static readonly Dictionary<long, long> _unused3 = new Dictionary<long, long>();
    public static readonly List<long> _unused4 = new List<long>();
    public static readonly Dictionary<int, float> _unused5 = new Dictionary<int, float>();
    public static readonly KeyValuePair<string, int>[] _unused6 = new KeyValuePair<string, int>[0];
}
