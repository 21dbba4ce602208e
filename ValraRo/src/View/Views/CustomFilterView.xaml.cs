/*
 * The page of custom file types: the overview goes here when its custom filter is on. Its
 * CustomViewModel keeps the list; setting it goes on to the scan method, back to the overview.
 */
using ValraRo.ViewModel;

namespace ValraRo.View.Views
{
    /// <summary>
    /// Interaction logic for CustomFilterView.xaml
    /// </summary>
    public partial class CustomFilterView
    {
        public CustomFilterView()
        {
            DataContext = new CustomViewModel();
            InitializeComponent();
        }
    }
}
