/*
 * Measures frame rate in real time: each Update counts a frame, and once more than a second has
 * passed since the last sample it turns the count into frames per second. It keeps the last ten
 * samples and stores their mean for CurrentFPS to return. Instance finds the component in the
 * scene on first use and throws if there is none.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class FramerateSampler : MonoBehaviour
{
    private const int _recordCount = 10;
    private static FramerateSampler _instance;
    private float _lastInterval;
    private float _updateInterval = 1.0f;
    private int _frames;
    private float _fps;
    /// <summary>
    /// Capacity is _recordCount + 1 because the queue briefly holds eleven samples before the
    /// oldest is dropped.
    /// </summary>
    private Queue<float> _recordQueue = new Queue<float>(_recordCount + 1);
    public bool needFake = false;

    private float _currentFPS;
    /// <summary>
    /// Get instance of FramerateSampler, usually not get until it initializes finished.
    /// </summary>
    public static FramerateSampler Instance
    {
        get
        {
            if (null == _instance)
            {
                _instance = GameObject.FindObjectOfType<FramerateSampler>();
                if (null == _instance)
                {
                    throw new ArgumentException("FramerateSampler hasn't been created yet.");
                }
            }
            return _instance;
        }
    }

    public void Startup()
    {
    }

    void Update()
    {
        ++_frames;
        // Unscaled real time is used, so changing Time.timeScale does not skew the rate;
        // _lastInterval starts at zero, so the first sample spans all the time since startup.
        float t = Time.realtimeSinceStartup;
        if (_lastInterval + _updateInterval < t)
        {
            // Example: 75 frames over 1.25 seconds gives 60.
            _fps = _frames / (t - _lastInterval);
            _frames = 0;
            _lastInterval = t;
            _recordQueue.Enqueue(_fps);
            if (_recordQueue.Count > _recordCount)
            {
                _recordQueue.Dequeue();
            }
            _currentFPS = GetAverageFPS();
        }
    }

    /// <summary>
    /// get average FPS, 
    /// </summary>
    private float GetAverageFPS()
    {
        float average = 0.0f;
        foreach (var fps in _recordQueue)
        {
            average += fps;
        }
        // This is only called right after an enqueue, so Count is at least one here.
        return average / _recordQueue.Count;
    }

    /// <summary>
    /// Get current fps
    /// </summary>
    public float CurrentFPS
    {
        get
        {
            // While needFake is set the measured value is ignored and 2 is returned.
            if (needFake)
                return 2;
            return _currentFPS;
        }
    }
}
