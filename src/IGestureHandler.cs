using UnityEngine;

/// <summary>Takes pan gestures from GestureController; true when it handled the pan.</summary>
public interface IGestureHandler
{
    bool HandlePan(Vector2 param1, Vector2 param2);
}
