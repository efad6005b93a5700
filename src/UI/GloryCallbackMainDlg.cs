/*
 * Main dialog of the callback activity. A button bar index picks one of four content views (0
 * billboard, 1 packages, 2 daily activity, 3 players to call back); selecting hides every view and
 * shows the chosen one. OnOpen fills the view map, selects tab 0, starts a per-second countdown
 * and listens for activity data changes. OnClose disposes the views, empties the map and removes
 * both subscriptions. The dialog closes itself when the activity stops running or its remaining
 * time reaches zero.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    public class GloryCallbackMainDlg : Dialog
    {
        public UILabel remainLabel;

        public UIButtonBar buttonBar;

        public GloryCallbackBillboard billBroad;

        public GloryCallbackNeedToCallbackUserContent needCallbackList;


        public GloryCallbackDailyActiveContent activeContent;

        public GloryCallbackPackagesContent packageContent;


        public GameObject callbackNumRewardRedPoint;

        public GameObject callbackActiveRewardRedPoint;


        GameObject[] _buttons;

        public UILabel title;

        private Dictionary<int, IContentView> _contents = new Dictionary<int, IContentView>();

        public override void OnOpen(UIControler.UIParameter orgParam)
        {
            base.OnOpen(orgParam);

            title.text = Utils.XLAT("event_prestige_summon_name");

            // GetButtons fills _contents before the handler and the first selection are set, so a
            // selection can find its view.
            _buttons = GetButtons();
            buttonBar.OnSelectedHandler = OnButtonBarClick;
            buttonBar.SelectedIndex = 0;

            // Calling OnProcess once fills the countdown label right away instead of after the
            // first tick.
            OnProcess(0);

            Oscillator.Instance.secondEvent += OnProcess;

            GloryCallbackActivityPayload.Instance.OnActivityDataChanged += OnDataChange;

            GloryCallbackActivityPayload.Instance.PushBi("glory_callback_open_main");
        }

        void OnDataChange()
        {
            // If the activity is no longer running, it shows a toast, closes the dialog and skips
            // the red-dot update.
            if(!GloryCallbackActivityPayload.Instance.IsRunning())
            {
                UI.UIManager.inst.toast.Show(Utils.XLAT("toast_event_return_closed"),null,3);
                UIManager.inst.CloseDlg();
                return;
            }

            // The red dots mirror the call-count reward and gift tips from OnlineUser.
            callbackNumRewardRedPoint.SetActive(GloryCallbackActivityPayload.Instance.OnlineUser.NeedShowCallNumTip());
            callbackActiveRewardRedPoint.SetActive(GloryCallbackActivityPayload.Instance.OnlineUser.NeedShowGiftTip());
        }

        public override void OnClose(UIControler.UIParameter orgParam)
        {
            base.OnClose(orgParam);
            buttonBar.OnSelectedHandler = OnButtonBarClick;

            foreach (var p in _contents.Values)
            {
                p.Dispose();
            }

            // Emptying the map is needed because the next OnOpen adds the same keys again through
            // Dictionary.Add, which throws on a duplicate key.
            _contents.Clear();

            Oscillator.Instance.secondEvent -= OnProcess;

            GloryCallbackActivityPayload.Instance.OnActivityDataChanged -= OnDataChange;
        }

        void OnProcess(int time)
        {
            var remain = GloryCallbackActivityPayload.Instance.Activity.RemainTime;

            // At zero or below it unsubscribes and closes the dialog, then still writes the label
            // once.
            if (remain <=0)
            {
                Oscillator.Instance.secondEvent -= OnProcess;

                UIManager.inst.CloseDlg();
            }

            var timeString = Utils.FormatTime(remain, true, true, true);
            remainLabel.text = Utils.XLAT("event_begins_in_status",0, timeString);
        }

        void OnButtonBarClick(int selectedIndex)
        {
            foreach (var t in _contents.Values)
                t.Hide();

            // An index with no registered view leaves every view hidden.
            if (_contents.ContainsKey(selectedIndex))
            {
                _contents[selectedIndex].Show();
            }
        }

        /// <summary>
        /// Registers the four views by index as a side effect and returns null.
        /// </summary>
        GameObject[] GetButtons()
        {
            _contents.Add(0, billBroad);

            _contents.Add(1, packageContent);

            _contents.Add(2, activeContent);

            _contents.Add(3, needCallbackList);

            return null;
        }
    }

}
