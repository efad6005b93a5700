/*
 * Fills one jackpot winner row with kingdom, alliance acronym and name, formatted gold, time
 * elapsed since the win, and the winner's portrait. SetData subscribes to the Oscillator second
 * event so the elapsed time redraws every second. Each SetData call adds one subscription, and
 * each ClearData call removes one.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class JackpotRankSlotRenderer : MonoBehaviour
{
    public UILabel player;
    public UILabel winGoldAmount;
    public UILabel winTime;
    public UITexture winnerHeadPortrait;
    public UISprite dividingLineSprite;

    private JackpotRankInfo jackpotRankInfo = null;
    private bool showDividingLine;

    public void SetData(JackpotRankInfo jri, bool showDividingLine = true)
    {
        jackpotRankInfo = jri;
        this.showDividingLine = showDividingLine;
        AddEventHandler();
        UpdateUI();
        UpdateWinnerHeadInfo();
    }

    private void UpdateUI()
    {
        if (jackpotRankInfo != null)
        {
            player.text = string.Empty;
            // Example: kingdom 12 with acronym ABC gives "K12 (ABC)" followed directly by the
            // winner name; with no acronym it gives "K12 " followed by the name.
            player.text += "K" + jackpotRankInfo.winnerKingdom + " ";
            if (!string.IsNullOrEmpty(jackpotRankInfo.winnerAllianceAcronym))
                player.text += "(" + jackpotRankInfo.winnerAllianceAcronym + ")";
            player.text += jackpotRankInfo.winner;
            winGoldAmount.text = Utils.FormatThousands(jackpotRankInfo.winGoldAmount.ToString());
            // Elapsed seconds from the win to server time. Example: 90061 gives day 1, hour 1 and
            // min 1. Zero days or hours become empty strings, while minutes are filled whenever
            // they are non-negative.
            long span = NetServerTime.inst.ServerTimestamp - jackpotRankInfo.winTime;
            var day = span / 3600 / 24;
            var hour = span / 3600 % 24;
            var min = span % 3600 / 60;
            var para = new Dictionary<string, string>();
            para.Add("d", day > 0 ? day.ToString() + Utils.XLAT("chat_time_day") : string.Empty);
            para.Add("h", hour > 0 ? hour.ToString() + Utils.XLAT("chat_time_hour") : string.Empty);
            para.Add("m", min >= 0 ? min.ToString() + Utils.XLAT("chat_time_min") : string.Empty);
            winTime.text = ScriptLocalization.GetWithPara("chat_time_display", para, true);
            NGUITools.SetActive(dividingLineSprite.gameObject, showDividingLine);
        }
    }

    private void UpdateWinnerHeadInfo()
    {
        if (jackpotRankInfo == null)
            return;
        // 加载用户头像
        string customIconName = string.IsNullOrEmpty(jackpotRankInfo.winnerPortrait) ? "0" : jackpotRankInfo.winnerPortrait;
        // An empty portrait id has become "0" at this point, so the path ends in _0. The loader
        // also receives the winner's custom image.
        string iconName = "Texture/Hero/Portrait_Icon/player_portrait_icon_" + customIconName;
        CustomIconLoader.Instance.requestCustomIcon(winnerHeadPortrait, iconName, jackpotRankInfo.winnerImage);
        LordTitlePayload.Instance.ApplyUserAvator(winnerHeadPortrait, jackpotRankInfo.winnerLordTitleId);
    }

    public void ClearData()
    {
        RemoveEventHandler();
    }

    private void OnSecondEventHandler(int time)
    {
        UpdateUI();
    }

    #region add and remove event handler
    void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += OnSecondEventHandler;
    }

    void RemoveEventHandler()
    {
        // Guarded so that removing the handler does not touch the Oscillator once it is no longer
        // available.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondEventHandler;
        }
    }
    #endregion
}
