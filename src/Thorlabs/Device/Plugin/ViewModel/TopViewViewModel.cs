/*
 * A Prism bindable view model with an empty constructor and no properties or commands.
 */
using Prism.Mvvm;
using Prism.Commands;

namespace Thorlabs.Device.Plugin.ViewModel
{
    public class TopViewViewModel: BindableBase
    {
        #region Constructor
        public TopViewViewModel()
        {

        }
        #endregion
    }
    
}
