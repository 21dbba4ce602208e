/*
 * A text link: a click (mouse pressed and released on the text) raises Click.
 */
using System;
using System.Windows.Input;

namespace AbGui
{
    public partial class Link
    {
        /// <summary>
        /// Set by a press on the text, so a release raises Click only when the press also started
        /// on the text.
        /// </summary>
        private bool _pressed;

        public Link()
        {
            InitializeComponent();
        }

        public event EventHandler Click;

        public string Text
        {
            get { return m_text.Text; }
            set { m_text.Text = value; }
        }

        private void Text_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _pressed = true;
        }

        private void Text_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_pressed && Click != null)
            {
                Click(this, EventArgs.Empty);
            }
            // Reset on every release, so a later release without a new press on the text raises
            // nothing.
            _pressed = false;
        }
    }
}
