// Replacement for the FingerGestures library: the gesture events handed to the handlers (tap, drag,
// pinch) and the phases of a continuous gesture.
using UnityEngine;

public enum ContinuousGesturePhase
{
    None,
    Started,
    Updated,
    Ended,
}

/// <summary>Any gesture: where on the screen it happens.</summary>
public class Gesture
{
    public Vector2 Position { get; set; }
}

public class TapGesture : Gesture
{
}

/// <summary>A gesture that starts, updates and ends over several frames.</summary>
public class ContinuousGesture : Gesture
{
    public ContinuousGesturePhase Phase { get; set; }
}

public class DragGesture : ContinuousGesture
{
    /// <summary>Screen movement since the last update.</summary>
    public Vector2 DeltaMove { get; set; }
}

public class PinchGesture : ContinuousGesture
{
    /// <summary>Change of the distance between the two fingers since the last update.</summary>
    public float Delta { get; set; }
}
