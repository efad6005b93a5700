/*
 * Shows a localized text banner on a board and replays a reveal animation on a fixed cycle. Init
 * sets the text, sizes the board to it and starts a 3-second hide. While enabled, Ticks runs once
 * per second from the shared second event. Every (hidetime + showtime) ticks, Ticks shows the
 * banner and tweens its width from 0 to full; when the tween completes, the same 3-second hide
 * runs. Stop halts the tween and hides both parts, and Resume restarts the cycle from the hide
 * step.
 */
using I2.Loc;
using System.Collections;
using UnityEngine;

public class InfoBoard : MonoBehaviour
{
    public UILabel banner;
    public UISprite board;
    public int showtime;
    public int hidetime;
    private int boardwidth;
    public bool stop;
    private int tick;

    public void Init(string content)
    {
        banner.text = ScriptLocalization.Get(content, true);
        boardwidth = (int)banner.printedSize.x;
        // The board is 85 units wider than the printed text.
        board.width = boardwidth + 85;
        OnShiftComplete();
    }

    void Ticks(int obj = 0)
    {
        if (stop) return;
        tick++;
        // For example, hidetime 10 and showtime 5 replay on every 15th tick. If both are 0, the
        // int modulo throws DivideByZeroException.
        if (tick % (hidetime + showtime) == 0)
        {
            banner.gameObject.SetActive(true);
            banner.width = 0;
            board.gameObject.SetActive(true);

            // iTween calls Shift and OnShiftComplete by name. The width grows for showtime − 3
            // seconds, and the hide then waits 3 more, so each showing lasts showtime seconds.
            Hashtable ht = iTween.Hash(
            "from", 0,
            "to", 1,
            "time", showtime - 3,
            "onupdate", "Shift",
            "oncomplete", "OnShiftComplete",
            "easetype", "Linear");
            iTween.ValueTo(gameObject, ht);
        }
    }

    public void Stop()
    {
        stop = true;
        iTween.Stop(gameObject);
        banner.gameObject.SetActive(false);
        board.gameObject.SetActive(false);
    }

    /// <summary>
    /// The tick count is not reset, so the next replay keeps the old cycle position.
    /// </summary>
    public void Resume()
    {
        if (stop)
        {
            stop = false;
            OnShiftComplete();
        }
    }

    void Shift(float value)
    {
        banner.width = (int)(boardwidth * value);
    }

    void OnShiftComplete()
    {
        StartCoroutine(HideHint());
    }

    IEnumerator HideHint()
    {
        yield return new WaitForSeconds(3f);
        banner.gameObject.SetActive(false);
        board.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        Oscillator.Instance.secondEvent += Ticks;
    }

    private void OnDisable()
    {
        // The availability check avoids touching the second-event source when it is already gone,
        // for example during teardown.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= Ticks;
        }
    }
}
