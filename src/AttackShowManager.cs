/*
 * Runs one replay at a time. Startup stores the parameters, starts the looping march sound and
 * loads the board asynchronously. Once loaded, the board plays its controller action and arms a
 * timer that closes the top popup after the battle time. Terminate can come at any moment; it
 * stops the timer, sound and board, and the load callback checks _isRunning so a late load does
 * nothing. Callers hook onAttackShowBegin and onAttackShowTerminate to follow the two edges.
 */
using System;
using UnityEngine;

/// <summary>
/// Plays the anniversary king-arena battle replay: loads the replay board, marches the attacking
/// troops at the target city, and closes the replay popup when the battle time is over. A lazily
/// created singleton that lives across scene loads, like the Merlin tower replay manager.
/// </summary>
public class AttackShowManager : MonoBehaviour
{
    const string BOARD_PATH = "Prefab/AnniversaryAttackShow/AttackShowBaseboard";
    const float DEFAULT_BATTLE_TIME = 10f;

    /// <summary>
    /// Created on first access with a DontDestroy component, so the same instance serves every
    /// later scene.
    /// </summary>
    private static AttackShowManager _instance;

    public static AttackShowManager Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject obj = new GameObject("AttackShowManager");
                _instance = obj.AddComponent<AttackShowManager>();
                obj.AddComponent<DontDestroy>();
            }
            return _instance;
        }
    }

    public Action onAttackShowBegin;
    public Action onAttackShowTerminate;

    /// <summary>
    /// True from Startup until Terminate; the pending board load checks it before building
    /// anything.
    /// </summary>
    private bool _isRunning;
    private AttackShowPara _para;
    private GameObject _board;
    private Coroutine _attackShowCoroutine;

    public bool IsRunning
    {
        get { return _isRunning; }
    }

    public AttackShowPara Param
    {
        get { return _para; }
    }

    public void Startup(AttackShowPara para)
    {
        if (para == null)
            return;
        _para = para;
        _isRunning = true;
        // The sound loops until Terminate stops it.
        AudioManager.Instance.PlaySound("sfx_march_attacking", true);
        PlayAttackShow();
    }

    private void PlayAttackShow()
    {
        AssetManager.Instance.LoadAsync(BOARD_PATH, (obj, ret) =>
        {
            if (!_isRunning)
                return;
            GameObject prefab = obj as GameObject;
            // A missing prefab still yields an empty board, so the timer and the begin callback
            // run anyway.
            _board = prefab != null ? UnityEngine.Object.Instantiate(prefab) : new GameObject("AttackShowBaseboard");
            // The loaded asset is released right after instantiation; the instance stays alive.
            AssetManager.Instance.UnLoadAsset(BOARD_PATH);

            float battleTime = DEFAULT_BATTLE_TIME;
            MerlinTowerAttackShowController controller = _board.GetComponent<MerlinTowerAttackShowController>();
            if (controller != null)
            {
                // The board's own battletime replaces the 10-second default.
                battleTime = controller.battletime;
                controller.PlayAction(1);
            }

            // The handle is kept so Terminate can cancel the auto-close if the replay ends early.
            _attackShowCoroutine = Utils.ExecuteInSecs(battleTime, () =>
            {
                _attackShowCoroutine = null;
                UI.UIManager.inst.CloseTopPopup();
            });

            if (onAttackShowBegin != null)
                onAttackShowBegin();
        });
    }

    public void Terminate()
    {
        // Cleared first so a board load still in flight bails out instead of creating a board
        // after teardown.
        _isRunning = false;
        StopAttackShowCoroutine();
        AudioManager.Instance.StopSound("sfx_march_attacking");
        // Stopping the replay switches the music back to the city track.
        AudioManager.Instance.PlayBGM("bgm_city2");

        if (_board != null)
        {
            MerlinTowerAttackShowController controller = _board.GetComponent<MerlinTowerAttackShowController>();
            if (controller != null)
                controller.Dispose();
            Destroy(_board);
            _board = null;
        }

        if (onAttackShowTerminate != null)
            onAttackShowTerminate();
    }

    /// <summary>
    /// Cancels only the auto-close timer and leaves the board and sound running; Terminate calls it
    /// as well.
    /// </summary>
    public void StopAttackShowCoroutine()
    {
        if (_attackShowCoroutine != null)
        {
            Utils.StopCoroutine(_attackShowCoroutine);
            _attackShowCoroutine = null;
        }
    }
}
