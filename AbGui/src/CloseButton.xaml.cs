/*
 * A small cross that closes what it sits on: its owner handles MouseDown.
 */
namespace AbGui
{
    public partial class CloseButton
    {
        public CloseButton()
        {
            InitializeComponent();
        }
    }
}
