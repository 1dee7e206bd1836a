/*
 * Holds display data for one amplitude choice: a waveform index, an icon drawing and an info text.
 * The icon and the text send change notices through the base class SetProperty.
 */
using MVVMFramework;
using System.Windows.Media;

namespace Thorlabs.Device.Plugin.Model
{
    public class Amplitude_Model : ObservableObject
    {
        public Amplitude_Model()
        {
        }

        private DrawingImage _iconDrawingImage;

        /// <summary>
        /// This is a plain auto-property, so unlike the two properties below it sends no change
        /// notice.
        /// </summary>
        public byte AmplitudeWaveformIndex { get; set; }
        public DrawingImage IconDrawingImage
        {
            get { return _iconDrawingImage; }
            set
            {
                SetProperty(ref _iconDrawingImage, value, () => IconDrawingImage);
            }
        }

        private string _info;

        public string Info
        {
            get { return _info; }
            set
            {
                SetProperty(ref _info, value, () => Info);
            }
        }

     
    }
}
