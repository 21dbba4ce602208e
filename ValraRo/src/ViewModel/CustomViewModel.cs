/*
 * Edits the list of file types for a custom filter and writes the result into the filter list
 * shared through ProcessViewModel.Instance. On construction, every "|"-separated part of the
 * shared FilterCollection is copied into CustomCollection. The view then adds or removes types
 * through the commands. SetCustomFilterCommand strips the types that other entries already hold,
 * stores the rest in CustomFilterStrings, adds their filter string to FilterCollection and moves
 * on to ScanMethodView. Property setters refresh the CanExecute state of the commands that depend
 * on them.
 */
using ValraRo.View.Views;
using AbGui;
using AbSettings;
using System.Collections.ObjectModel;
using System.Windows.Input;


namespace ValraRo.ViewModel
{
    public class CustomViewModel : ViewModelBase
    {
        #region Properties
        #region Commands
        public DelegateCommand AddDataTypeCommand { get; set; }

        public DelegateCommand RemoveSingleEntryCommand { get; set; }

        public DelegateCommand ClearListCommand { get; set; }

        public DelegateCommand SetCustomFilterCommand { get; set; }

        public ICommand GoBackCommand { get; set; }
        #endregion

        #region Variables
        /// <summary>
        /// Holds the types shown and edited; AddDataTypeCommand adds to it without a duplicate
        /// check.
        /// </summary>
        private ObservableCollection<string> _customCollection;
        private string _selectedCustomType;
        private string _newDataType;
        #endregion

        #region Public Properties
        public ObservableCollection<string> CustomCollection
        {
            get { return _customCollection; }
            set
            {
                if (_customCollection == value)
                    return;
                _customCollection = value;
            }
        }
        public string SelectedCustomType
        {
            get { return _selectedCustomType; }
            set
            {
                if (_selectedCustomType == value)
                    return;
                _selectedCustomType = value;
                // The remove command is enabled only while a type is selected, so its state has to
                // be re-read on each change of selection.
                RemoveSingleEntryCommand.RaiseCanExecuteChanged();
                InvokePropertyChanged("SelectedCustomType");
            }
        }
        public string NewDataType
        {
            get { return _newDataType; }
            set
            {
                if (_newDataType == value)
                    return;
                _newDataType = value;
                // Clearing NewDataType after an add also runs this setter, which is how
                // ClearListCommand re-reads the now non-empty list.
                ClearListCommand.RaiseCanExecuteChanged();
                AddDataTypeCommand.RaiseCanExecuteChanged();
                InvokePropertyChanged("NewDataType");
            }
        }
        #endregion
        #endregion

        #region Constructor
        public CustomViewModel()
        {
            CustomCollection = new ObservableCollection<string>();

            
            // When no filter has been registered yet, nothing is merged and the list starts empty.
            if (ProcessViewModel.Instance.FilterCollection.Count > 0)
                CombineFilters();
            
            
            AddDataTypeCommand = new DelegateCommand(() =>
            {                
                // The text is added as typed, with no trimming. The CanExecute below keeps null,
                // empty and whitespace-only text out.
                CustomCollection.Add(NewDataType);
                // Resetting the text disables this command until new text is typed and, through
                // the setter, refreshes ClearListCommand.
                NewDataType = "";
                SetCustomFilterCommand.RaiseCanExecuteChanged();
            },
            () =>
            {
                if (string.IsNullOrWhiteSpace(NewDataType))
                    return false;
                return true;
            });

            ClearListCommand = new DelegateCommand(() =>
            {
                CustomCollection.Clear();
            },
            () =>
            {
                if (CustomCollection != null && CustomCollection.Count > 0)
                    return true;
                return false;
            });

            RemoveSingleEntryCommand = new DelegateCommand(() =>
            {
                // Remove drops only the first matching entry and returns false when nothing
                // matched, in which case no refresh is needed.
                if (CustomCollection.Remove(SelectedCustomType))
                    ClearListCommand.RaiseCanExecuteChanged();
            }, () =>
            {
                if (SelectedCustomType == null)
                    return false;
                return true;
            });

            SetCustomFilterCommand = new DelegateCommand(() =>
            {
                SetCustomFilter();
                // SetCustomFilter runs first so the shared filter list is complete before the next
                // view is shown.
                Model.MainModel.Instance.FormSwitcher.ShowForm(new ScanMethodView());


            }, () =>
            {
                if (CustomCollection != null && CustomCollection.Count > 0)
                    return true;
                return false;
            });
            GoBackCommand = new DelegateCommand(delegate
            {
                // Built with the single-argument DelegateCommand, so going back is always enabled.
                Model.MainModel.Instance.FormSwitcher.ShowForm(new Overview(), AbGui.FormSwitcher.MoveingTypes.Backward);
            });
        }
        #endregion

        /// <summary>
        /// Replaces the custom entry of an earlier visit in FilterCollection by the types of
        /// CustomCollection that the other entries don't hold.
        /// </summary>
        public void SetCustomFilter()
        {
            // The entry built from the previous CustomFilterStrings is removed first. This keeps
            // it from counting as one of the other entries below, and a repeated visit does not
            // leave two custom entries.
            ProcessViewModel.Instance.FilterCollection.Remove(Model.Filter.getFilterString(ProcessViewModel.Instance.CustomFilterStrings));
            // Example: FilterCollection holds an entry that splits into a and b, plus an earlier
            // custom entry made from [c]. CustomCollection holds a, b and c from CombineFilters
            // plus a typed d. After the custom entry is dropped, a and b are stripped, so
            // CustomFilterStrings becomes [c, d].
            foreach (string item in ProcessViewModel.Instance.FilterCollection)
            {
                string[] array = item.Split(new string[]{"|"}, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (string str in array)
                {
                    if (CustomCollection.Contains(str))
                        CustomCollection.Remove(str);
                }
            }
            
            // If every type was stripped, this array is empty and its filter string is still added
            // below.
            ProcessViewModel.Instance.CustomFilterStrings = new string[CustomCollection.Count];
            int i = 0;
            foreach (string item in CustomCollection)
            {
                ProcessViewModel.Instance.CustomFilterStrings[i] = item;
                i++;
            }

            ProcessViewModel.Instance.FilterCollection.Add(Model.Filter.getFilterString(ProcessViewModel.Instance.CustomFilterStrings));
        }

        public void CombineFilters()
        {
            
            // Adds each distinct non-empty part of every shared entry, including the parts of the
            // built-in filters, which SetCustomFilter strips again later.
            foreach (string item in ProcessViewModel.Instance.FilterCollection)
            {
                string[] array = item.Split(new string[] { "|" }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (string str in array)
                {
                    if (!CustomCollection.Contains(str))
                        CustomCollection.Add(str);
                }                
            }
        }
    }
}
