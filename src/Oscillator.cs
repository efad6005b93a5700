using System;
using UnityEngine;

/// <summary>
/// The game's clock ticker: updateEvent every frame (with the frame's delta time), secondEvent
/// once each time the server's second changes (with the server timestamp) and threeSecondEvent
/// every third server second. Made on first use on an object of its own that lives across scenes.
/// </summary>
public class Oscillator : MonoBehaviour
{
    private static Oscillator _instance;

    public static bool IsAvailable
    {
        get { return _instance != null; }
    }

    public static Oscillator Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("Oscillator");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<Oscillator>();
            }
            return _instance;
        }
    }

    public event Action<double> updateEvent;
    public event Action<int> secondEvent;
    public event Action threeSecondEvent;

    private int _lastSecond;

    public NetServerTime ServerTime
    {
        get { return NetServerTime.inst; }
    }

    private void Awake()
    {
        if (_instance == null)
            _instance = this;
    }

    private void Update()
    {
        if (updateEvent != null)
            updateEvent(Time.deltaTime);
        int now = NetServerTime.inst.ServerTimestamp;
        if (now == _lastSecond)
            return;
        bool third = now / 3 != _lastSecond / 3;
        _lastSecond = now;
        if (secondEvent != null)
            secondEvent(now);
        if (third && threeSecondEvent != null)
            threeSecondEvent();
    }

    public bool HasSecondEvent(Action<int> handler)
    {
        return secondEvent != null && Array.IndexOf(secondEvent.GetInvocationList(), handler) >= 0;
    }

    /// <summary>Drops every listener (on game restart); the ticker itself keeps running.</summary>
    public void Dispose()
    {
        updateEvent = null;
        secondEvent = null;
        threeSecondEvent = null;
    }

    private void OnDestroy()
    {
        if (_instance == this)
            _instance = null;
    }
}
