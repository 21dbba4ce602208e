/*
 * Shows notification balloons one at a time in the corner of the screen's work area by the tray.
 * A balloon whose model's ignore key is stored is not shown; one that comes while another is open
 * waits until that one is closed. A balloon closes after the given time (0: when closed by hand).
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using AbGui.Models;

namespace AbGui.Controls.NotifyIcon
{
    public class NotificationScheduler
    {
        private static NotificationScheduler _instance;
        public static NotificationScheduler Instance
        {
            get { return _instance ?? (_instance = new NotificationScheduler()); }
        }

        private readonly Queue<Action> _waiting = new Queue<Action>();
        private Popup _popup;
        private DispatcherTimer _timer;

        /// <param name="balloon">the balloon, its BalloonModel as DataContext</param>
        /// <param name="milliseconds">how long it is shown, 0: until it is closed</param>
        /// <param name="animation">how it opens</param>
        /// <param name="showEvenIfIgnored">show it though its ignore key is stored</param>
        public void Balloon(UIElement balloon, int milliseconds, PopupAnimation animation, bool showEvenIfIgnored = false)
        {
            var element = balloon as FrameworkElement;
            var model = element != null ? element.DataContext as BalloonModel : null;
            if (!showEvenIfIgnored && model != null && model.IsIgnored)
            {
                return;
            }
            if (_popup != null)
            {
                _waiting.Enqueue(() => Show(balloon, milliseconds, animation));
                return;
            }
            Show(balloon, milliseconds, animation);
        }

        public void CloseBalloon()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
            if (_popup != null)
            {
                _popup.IsOpen = false;
                _popup.Child = null;
                _popup = null;
            }
            if (_waiting.Count > 0)
            {
                _waiting.Dequeue()();
            }
        }

        /// <summary>
        /// The ignore button of a balloon: runs the model's IgnoreButtonCommand, or without one stores
        /// the ignore key and closes the balloon.
        /// </summary>
        internal void Ignore(BalloonModel model)
        {
            if (model != null && model.IgnoreButtonCommand != null)
            {
                model.IgnoreButtonCommand.Execute(model);
                return;
            }
            if (model != null)
            {
                model.IgnoreThisBalloonInTheFuture();
            }
            CloseBalloon();
        }

        private void Show(UIElement balloon, int milliseconds, PopupAnimation animation)
        {
            balloon.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var workArea = SystemParameters.WorkArea;
            _popup = new Popup
            {
                Child = balloon,
                AllowsTransparency = true,
                PopupAnimation = animation,
                StaysOpen = true,
                Placement = PlacementMode.AbsolutePoint,
                HorizontalOffset = workArea.Right - balloon.DesiredSize.Width,
                VerticalOffset = workArea.Bottom - balloon.DesiredSize.Height
            };
            _popup.IsOpen = true;
            if (milliseconds > 0)
            {
                _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
                _timer.Tick += delegate { CloseBalloon(); };
                _timer.Start();
            }
        }
    }
}
