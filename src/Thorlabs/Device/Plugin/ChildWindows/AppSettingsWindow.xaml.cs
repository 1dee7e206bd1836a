/*
 * Dialog that shows a list of application options held in an observable collection, which is also
 * the window's data context. Each change to that collection re-checks the list box selection so
 * that it stays on an option still in the list, or is cleared when the list is empty. OK closes
 * the dialog with a true result.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using Thorlabs.Device.Plugin.Model;

namespace Thorlabs.Device.Plugin.ChildWindows
{
    /// <summary>
    /// Interaction logic for AppSettingsWindow.xaml
    /// </summary>
    public partial class AppSettingsWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        // locals
        private ObservableCollection<Option_Model> _options = new ObservableCollection<Option_Model>();


        // property changed
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propName)
        {
            // The handler is copied to a local first, so a subscriber detaching between the null
            // check and the call cannot cause a null call.
            System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        public AppSettingsWindow(string sn)
        {
            InitializeComponent();
            WindowTitle = "Application Options (SN: " + sn + ")";
            
            DataContext = Options;

            _options.CollectionChanged += OptionsCollectionChanged;
            _optionsListBox.SelectedIndex = 0;

            ListboxItemColor = System.Windows.Media.Colors.Red;
            // WindowTitle has no notifying setter, so its change is raised by hand once the title
            // is set.
            OnPropertyChanged("WindowTitle");
        }

        public System.Windows.Media.Color ListboxItemColor { get; set; }
        public System.Collections.Generic.IList<Option_Model> Options => _options;

        void OptionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
           // This only acts when the selection is missing, is not an Option_Model, or is no longer
           // in Options. For example, removing the selected option from three leaves two and
           // selects the first; clearing the list leaves nothing selected.
           if (!(_optionsListBox.SelectedItem is Option_Model) || !Options.Contains(_optionsListBox.SelectedItem as Option_Model))
            {
                if (Options.Count == 0)
                {
                    _optionsListBox.SelectedItem = null;
                }
                else
                {
                    _optionsListBox.SelectedIndex = 0;
                }
            }
        }

        public string WindowTitle { get; set; }


        private void OnOK(object sender, RoutedEventArgs e)
        {
            // For a window shown with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true.
            DialogResult = true;
        }
    }
}
