/*
 * Presents a SystemFault_Model to the view as an icon and an info string, both read straight from
 * the model on each access.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MVVMFramework;
using Thorlabs.Device.Plugin.Model;

namespace Thorlabs.Device.Plugin.ViewModel
{
    public class SystemFault_ViewModel:ViewModelBase<SystemFault_Model>
    {
        /// <summary>
        /// The base class receives null, and the model is assigned afterwards through Model.
        /// </summary>
        public SystemFault_ViewModel(SystemFault_Model model):base(null)
        {
            this.Model = model;
        }
        /// <summary>
        /// A new BitmapImage is created on every read; a null or empty IconPath falls back to the
        /// packaged UnknownDevice image, otherwise the path may be relative or absolute.
        /// </summary>
        public ImageSource FaultIcon
        {
            get
            {
                if (String.IsNullOrEmpty(this.Model.IconPath))
                {
                    return new BitmapImage(new Uri("/Resources/Images/UnknownDevice.png", UriKind.Relative));
                }
                else
                {
                    return new BitmapImage(new Uri(this.Model.IconPath, UriKind.RelativeOrAbsolute));
                }                
            }
        }
        public string FaultInfo
        {
            get
            {
                return Model.Info;
            }
        }

    }
}
