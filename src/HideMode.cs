/// <summary>How HiddenObjectPosSaver hides: by moving it away, by fading it out, or both.</summary>
public enum HideMode
{
    move,
    alpha,
    all,
}
