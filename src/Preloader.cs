using System;

/// <summary>
/// Loads what the game needs after login. Once the user data is in (InitUserDataState, or the
/// policy notice after it, calls OnInitDataFinish) it runs LoadExtraDataState; when that step
/// reports back (OnLoadExtraDataFinish) the data is complete and GameEngine.canStartGame is set,
/// which is the boot runner's signal to call GameEngine.StartGame.
/// </summary>
public class Preloader
{
    private static Preloader _inst;

    private LoadExtraDataState _extraDataState;
    private bool _initDataFinished;
    private bool _extraDataFinished;

    public static Preloader inst
    {
        get
        {
            if (_inst == null)
            {
                _inst = new Preloader();
            }
            return _inst;
        }
    }

    public void Init()
    {
        Clear();
    }

    public void Dispose()
    {
        Clear();
    }

    private void Clear()
    {
        if (_extraDataState != null)
        {
            _extraDataState.Dispose();
            _extraDataState = null;
        }
        _initDataFinished = false;
        _extraDataFinished = false;
    }

    /// <summary>
    /// The login data is in; a second report of the same session is ignored.
    /// </summary>
    public void OnInitDataFinish()
    {
        if (_initDataFinished)
        {
            return;
        }
        _initDataFinished = true;
        _extraDataState = new LoadExtraDataState();
        _extraDataState.Start();
    }

    public void OnLoadExtraDataFinish()
    {
        if (_extraDataFinished)
        {
            return;
        }
        _extraDataFinished = true;
        if (GameEngine.Instance != null)
        {
            GameEngine.Instance.canStartGame = true;
        }
    }
}
