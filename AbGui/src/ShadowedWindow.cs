/*
 * A border-less window that keeps the system's shadow. InitiResizer lets it be resized from its
 * edges; the element set as WindowMoveElement (its own title bar) drags it around.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;

namespace AbGui
{
    public class ShadowedWindow : Window
    {
        private UIElement _windowMoveElement;

        /// <summary>
        /// Caption height 0 leaves dragging to WindowMoveElement, the 6-pixel border lets the edges
        /// resize the window, and the glass frame of 1 keeps the system shadow.
        /// </summary>
        public void InitiResizer()
        {
            ResizeMode = ResizeMode.CanResize;
            WindowChrome.SetWindowChrome(this, new WindowChrome
            {
                CaptionHeight = 0,
                ResizeBorderThickness = new Thickness(6),
                GlassFrameThickness = new Thickness(1),
                CornerRadius = new CornerRadius(0),
                UseAeroCaptionButtons = false
            });
        }

        public UIElement WindowMoveElement
        {
            get { return _windowMoveElement; }
            set
            {
                // The handler is taken off the element set before, so swapping elements never
                // leaves two of them dragging the window, and setting null only detaches.
                if (_windowMoveElement != null)
                {
                    _windowMoveElement.MouseLeftButtonDown -= WindowMoveElement_MouseLeftButtonDown;
                }
                _windowMoveElement = value;
                if (_windowMoveElement != null)
                {
                    _windowMoveElement.MouseLeftButtonDown += WindowMoveElement_MouseLeftButtonDown;
                }
            }
        }

        private void WindowMoveElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the check on the button state.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
