using System;

/// <summary>
/// How strong the device is, as a rating (2000 is a mid device; GameEngine lowers the resolution
/// below it): from the processor count once the game starts, a middle default before.
/// </summary>
public class PerformanceConfiguration
{
    public const int DEFAULT_RATING = 2000;

    private static PerformanceConfiguration _instance;

    public static PerformanceConfiguration Instance
    {
        get
        {
            if (_instance == null)
                _instance = new PerformanceConfiguration();
            return _instance;
        }
    }

    public int Rating { get; private set; }

    public void InitializeDefault()
    {
        Rating = DEFAULT_RATING;
    }

    /// <summary>Rates the device: 500 per processor core.</summary>
    public void Initialize()
    {
        Rating = Math.Max(500, Environment.ProcessorCount * 500);
    }
}
