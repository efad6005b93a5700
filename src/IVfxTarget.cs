using UnityEngine;

/// <summary>Something a skill effect can play on.</summary>
public interface IVfxTarget
{
    Transform transform { get; }
}
