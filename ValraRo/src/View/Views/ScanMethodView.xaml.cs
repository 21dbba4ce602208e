/*
 * The page of the scan's method: deep scan and recycle bin, chosen on its ScanMethodViewModel,
 * which starts the scan (through the advertising slot) or goes back to the overview.
 */
using ValraRo.ViewModel;

namespace ValraRo.View.Views
{
    /// <summary>
    /// Interaction logic for ScanMethodView.xaml
    /// </summary>
    public partial class ScanMethodView
    {
        public ScanMethodView()
        {
            DataContext = new ScanMethodViewModel();
            InitializeComponent();
        }
    }
}
