/*
 * Builds the ring once, in the constructor, around the canvas point (60,60). A dispatcher timer on
 * the control's own thread turns it by adding one dot's angle to spinnerRotate each tick. The
 * visibility handler starts and stops that timer, and the unload handler stops it too.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace TimeSheep
{
    /// <summary>
    /// A spinning progress indicator: a ring of dots, fading from first to last, turns while the control is visible.
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        private const int DotCount = 9;
        private const double Radius = 50.0;
        private const double DotSize = 20.0;

        private readonly DispatcherTimer animationTimer;

        public CircularProgressBar()
        {
            InitializeComponent();

            for (int i = 0; i < DotCount; i++)
            {
                // the dots fade counter-clockwise, behind the first one as the ring turns clockwise
                double angle = -2 * Math.PI * i / DotCount;
                var dot = new Ellipse
                {
                    Width = DotSize,
                    Height = DotSize,
                    Fill = Brushes.SteelBlue,
                    Opacity = 1.0 - (double)i / DotCount
                };
                // Dot i=1 sits at -40°: left is 60 + 50·sin(-40°) - 10 ≈ 17.9 and top is 60 -
                // 50·cos(40°) - 10 ≈ 21.7. The 10 centres the 20-wide dot on its point, as Canvas
                // positions the top-left corner.
                Canvas.SetLeft(dot, 60.0 + Radius * Math.Sin(angle) - DotSize / 2);
                Canvas.SetTop(dot, 60.0 - Radius * Math.Cos(angle) - DotSize / 2);
                canvas.Children.Add(dot);
            }

            animationTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, Dispatcher);
            animationTimer.Interval = TimeSpan.FromMilliseconds(75);
            animationTimer.Tick += HandleAnimationTick;
        }

        private void HandleAnimationTick(object sender, EventArgs e)
        {
            // Each tick adds 360/9 = 40°, one dot's step, so with 75 ms ticks a full turn takes
            // 675 ms. The modulo wraps 320 + 40 back to 0.
            spinnerRotate.Angle = (spinnerRotate.Angle + 360.0 / DotCount) % 360;
        }

        private void HandleVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                animationTimer.Start();
            }
            else
            {
                animationTimer.Stop();
            }
        }

        private void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            animationTimer.Stop();
        }
    }
}
