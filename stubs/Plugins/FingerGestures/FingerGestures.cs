// Replacement for the FingerGestures library (input gestures): the static entry point with the global
// touch filter and the fingers. No touch or mouse input reaches this machine's engine stand-in, so
// there are no fingers (GetFinger answers null) and the recognizers raise nothing.
using UnityEngine;

public static class FingerGestures
{
    /// <summary>Decides whether a finger at a screen position may take part in gestures.</summary>
    public delegate bool GlobalTouchFilterDelegate(int fingerIndex, Vector2 position);

    /// <summary>One finger (a touch or a mouse button).</summary>
    public class Finger
    {
        /// <summary>A touch rather than a mouse button.</summary>
        public bool IsTouch { get; set; }
    }

    public static GlobalTouchFilterDelegate GlobalTouchFilter { get; set; }

    /// <summary>The finger with this index; null, as no finger exists here.</summary>
    public static Finger GetFinger(int index)
    {
        return null;
    }
}
