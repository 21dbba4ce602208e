/*
 * The program's one main model. Its FormSwitcher is the content area of the main window: the start
 * places it there, and every view model shows the next screen through it.
 */
using AbGui.FormSwitcher;

namespace ValraRo.Model
{
    public class MainModel
    {
        private static MainModel _instance;
        private FormSwitcherControl _formSwitcher;

        public static MainModel Instance
        {
            get { return _instance ?? (_instance = new MainModel()); }
        }

        /// <summary>
        /// Made on the first read, which is the start's, on the UI thread.
        /// </summary>
        public FormSwitcherControl FormSwitcher
        {
            get { return _formSwitcher ?? (_formSwitcher = new FormSwitcherControl()); }
        }
    }
}
