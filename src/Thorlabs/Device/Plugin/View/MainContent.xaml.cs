/*
 * Code-behind for a WPF user control. The constructor creates a MainContentViewModel, makes it the
 * DataContext and hands it the signal plot and status popup controls. The control raises
 * PropertyChanged for its own BehaviorDuration property. Key and mouse handlers push typed text
 * into bound sources, and any left click collapses the settings expander unless it lands inside
 * it.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using TL_WPF_UserControls.UserControlClasses;
using Thorlabs.Device.Plugin.ViewModel;

namespace Thorlabs.Device.Plugin.View
{
    public partial class MainContent : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propName)
        {
            // Copying the handler to a local means a subscriber removed between the null check and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler tempPropertyChanged = PropertyChanged;
            if (tempPropertyChanged != null)
                tempPropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public MainContent()
        {
            InitializeComponent();
            MainContentViewModel viewModel = new MainContentViewModel();
            this.DataContext    = viewModel;
            // These assignments must follow InitializeComponent, which creates the named controls.
            viewModel.TL_SignalPlotCtrl = _tl_signalPlot;
            viewModel.StatusListPopup = _statusListPopup;
        }

        #region properties

        private double _behaviorDuration = 0;
        public double BehaviorDuration
        {
            get { return _behaviorDuration;}
            set{_behaviorDuration = value;OnPropertyChanged("BehaviorDuration");}
        }

        #endregion
        #region events
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var element = (TextBox)sender;
                var prop = TextBox.TextProperty;
                var binding = System.Windows.Data.BindingOperations.GetBindingExpression(element, prop);
                // Text boxes whose Text has no binding get a null expression, so Enter does
                // nothing for them.
                if (binding != null)
                {
                    binding.UpdateSource();
                }
            }
        }

        private void UserControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs on every left click, inside the expander or not, before the collapse check.
            updateSettings();
            // When the original source is not a Visual, the cast gives null and the expander keeps
            // its state.
            Visual visual = e.OriginalSource as Visual;
            if (visual != null && !visual.IsDescendantOf(_userSettingExpander))
            {
                _userSettingExpander.IsExpanded = false;
            }
        }

        public void updateSettings()
        {
            // Explicit bindings: DCOffsetString and Trigger get typed text only through these calls.
            _dcOffset.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            _trigger.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        private void _amplitude_output_switch_MouseEnter(object sender, MouseEventArgs e)
        {
            // Only the first hover while the duration is 0 sets it to 0.2; later hovers leave any
            // nonzero value alone.
            if (_behaviorDuration == 0)
            {
                BehaviorDuration = 0.2;
            }
        }

        private void TextBlock_IsMouseDirectlyOverChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

    }
}
