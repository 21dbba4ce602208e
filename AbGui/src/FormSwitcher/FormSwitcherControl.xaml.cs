/*
 * The content area of a main window: ShowForm puts a form (a page of the program) into it, at once
 * or sliding in from the given side while the form shown before slides out the other way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace AbGui.FormSwitcher
{
    public partial class FormSwitcherControl
    {
        /// <summary>
        /// Both slides take 300 ms; a ShowForm call made during that time cuts the running slide
        /// short through StopSliding.
        /// </summary>
        private static readonly Duration SlideDuration = new Duration(TimeSpan.FromMilliseconds(300));

        public FormSwitcherControl()
        {
            InitializeComponent();
        }

        public void ShowForm(UserControl form)
        {
            // Resets any transform left shifted by a cut-short slide, so the form shows in place
            // at once.
            StopSliding();
            m_oldForm.Content = null;
            m_newForm.Content = form;
        }

        public void ShowForm(UserControl form, MoveingTypes movingType)
        {
            StopSliding();
            var previous = m_newForm.Content;
            // The form is taken out of m_newForm first, since a WPF element can have only one
            // logical parent and setting it as m_oldForm's content while m_newForm still holds it
            // would throw.
            m_newForm.Content = null;
            m_oldForm.Content = previous;
            m_newForm.Content = form;

            // Slides cover the control's current size: with a width of 800 and FromRight, the new
            // form goes from X 800 to 0 and the old one from 0 to -800.
            var width = ActualWidth;
            var height = ActualHeight;
            switch (movingType)
            {
                case MoveingTypes.Backward:
                    Slide(m_newMove, TranslateTransform.XProperty, -width, 0);
                    Slide(m_oldMove, TranslateTransform.XProperty, 0, width);
                    break;
                case MoveingTypes.FromRight:
                    Slide(m_newMove, TranslateTransform.XProperty, width, 0);
                    Slide(m_oldMove, TranslateTransform.XProperty, 0, -width);
                    break;
                case MoveingTypes.FromBottom:
                    Slide(m_newMove, TranslateTransform.YProperty, height, 0);
                    Slide(m_oldMove, TranslateTransform.YProperty, 0, -height);
                    break;
            }
        }

        private void Slide(TranslateTransform move, DependencyProperty property, double from, double to)
        {
            var animation = new DoubleAnimation(from, to, SlideDuration) { EasingFunction = new QuadraticEase() };
            // Only the outgoing slot is emptied when its slide completes; the incoming one keeps
            // its form.
            if (move == m_oldMove)
            {
                var slidingOut = m_oldForm.Content;
                animation.Completed += delegate
                {
                    // Clears the slot only if it still holds the form that slid out, so a form
                    // moved there by a later ShowForm is kept.
                    if (m_oldForm.Content == slidingOut)
                    {
                        m_oldForm.Content = null;
                    }
                };
            }
            move.BeginAnimation(property, animation);
        }

        private void StopSliding()
        {
            foreach (var move in new[] { m_oldMove, m_newMove })
            {
                // A null animation removes the running one; X and Y are then set to 0 so both
                // slots sit in place.
                move.BeginAnimation(TranslateTransform.XProperty, null);
                move.BeginAnimation(TranslateTransform.YProperty, null);
                move.X = 0;
                move.Y = 0;
            }
        }
    }
}
