using UnityEngine;

/// <summary>Small math helpers: clamping a point into a rectangle and mapping a range onto another.</summary>
public static class Mathfx
{
    /// <summary>The point with x and y held inside the rectangle (z kept).</summary>
    public static Vector3 ClampWithRect(Vector3 point, Rect rect)
    {
        return new Vector3(Mathf.Clamp(point.x, rect.xMin, rect.xMax), Mathf.Clamp(point.y, rect.yMin, rect.yMax), point.z);
    }

    public static bool IsInRect(Vector3 point, Rect rect)
    {
        return point.x >= rect.xMin && point.x <= rect.xMax && point.y >= rect.yMin && point.y <= rect.yMax;
    }

    /// <summary>Maps value from [inMin, inMax] onto [outMin, outMax] in proportion (not clamped).</summary>
    public static float ScaleFloat(float value, float inMin, float inMax, float outMin, float outMax)
    {
        if (Mathf.Approximately(inMax, inMin))
            return outMin;
        return outMin + (value - inMin) / (inMax - inMin) * (outMax - outMin);
    }
}
