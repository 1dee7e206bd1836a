using Prism.Mvvm;

namespace Thorlabs.Device.Plugin.ViewModel
{
    /// <summary>
    /// One entry of a fixed list of choices, such as "10X" or "100K".
    /// </summary>
    public class DiscreteValue_ViewModel : BindableBase
    {
        private string _discreteValue;
        public string DiscreteValue
        {
            get { return _discreteValue; }
            set { SetProperty(ref _discreteValue, value); }
        }
    }
}
