// Replacement for the FingerGestures library: the drag and pinch recognizer components and the hover
// detector. They raise their events from finger input; no input reaches them on this machine, so they
// raise nothing.
using System;
using UnityEngine;

public class DragRecognizer : MonoBehaviour
{
    public event Action<DragGesture> OnGesture;
}

public class PinchRecognizer : MonoBehaviour
{
    public event Action<PinchGesture> OnGesture;
}

public enum FingerHoverPhase
{
    None,
    Enter,
    Exit,
}

/// <summary>A finger entering or leaving the object under it.</summary>
public class FingerHoverEvent
{
    public FingerHoverPhase Phase { get; set; }

    public GameObject Selection { get; set; }
}

public class FingerHoverDetector : MonoBehaviour
{
    public event Action<FingerHoverEvent> OnFingerHover;
}
