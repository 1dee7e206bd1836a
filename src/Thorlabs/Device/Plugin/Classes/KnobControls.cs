/*
 * Keeps colour and sensitivity settings for six knobs. Each colour is held twice: as a 16-bit
 * RGB565 ushort, which XmlSerializer writes, and as a WPF Color marked XmlIgnore for binding.
 * Setting either form converts the value and writes the other form's backing field directly. The
 * ushort setter also raises PropertyChanged for the matching Color property, but the Color setter
 * raises nothing for the ushort. The conversion drops low bits, so a colour taken through RGB565
 * and back can differ slightly. The sensitivity values are plain ushorts linked to nothing else.
 */
using Prism.Mvvm;
using System.Windows.Media;
using System.Xml.Serialization;

namespace Thorlabs.Device.Plugin.Classes
{
    public class KnobControls : BindableBase
    {
        public KnobControls()
        {
            // Black is (0,0,0), which encodes to RGB565 0, the default of the ushort fields, so
            // both forms of each colour start out matching without the ushort fields being set.
            _dcOffset_KnobColor = Colors.Black;
            _sweepExpansion_KnobColor = Colors.Black;
            _pdAmpGain_KnobColor = Colors.Black;
            _trigger_KnobColor = Colors.Black;
            _riseTime_KnobColor = Colors.Black;
            _amplitude_KnobColor = Colors.Black;
        }

        public ushort DCOffset_KnobColor_RGB565
        {
            get { return _dcOffset_KnobColor_RGB565; }
            set {
                if (_dcOffset_KnobColor_RGB565 == value)
                {
                    return;
                }

                // SetProperty raises the ushort's notification before the colour field is updated,
                // so a handler that reads DCOffset_KnobColor at that point still sees the old
                // colour.
                SetProperty(ref _dcOffset_KnobColor_RGB565, value);
                // Writing the field rather than the DCOffset_KnobColor property avoids running the
                // Color setter, which would convert back and overwrite the ushort with nothing
                // new.
                _dcOffset_KnobColor = Convert_16bit_to_ARGB(_dcOffset_KnobColor_RGB565);
                // This notification is raised by hand because the Color field was set directly. It
                // tells bindings on the colour to refresh, for example after XmlSerializer
                // restores the ushort from a file.
                OnPropertyChanged("DCOffset_KnobColor");
            }
        }
        private ushort _dcOffset_KnobColor_RGB565;

        /// <summary>
        /// Excluded from XML, so only the ushort is saved. On load, the ushort setter rebuilds this
        /// colour with alpha 255.
        /// </summary>
        [XmlIgnore]
        public Color DCOffset_KnobColor
        {
            get { return _dcOffset_KnobColor; }
            set
            {
                if (_dcOffset_KnobColor == value)
                {
                    return;
                }

                SetProperty(ref _dcOffset_KnobColor, value);
                // The ushort field is set without any notification, so bindings to
                // DCOffset_KnobColor_RGB565 are not refreshed. Alpha and the low bits of each
                // channel are lost here, while this Color field keeps the exact value it was
                // given.
                _dcOffset_KnobColor_RGB565 = Convert_ARGB_to_16bit(_dcOffset_KnobColor);
            }
        }
        private Color _dcOffset_KnobColor;

        /// <summary>
        /// Not linked to the colour, and no range check is applied. The other five sensitivity
        /// properties follow the same pattern.
        /// </summary>
        public ushort DCOffset_Sensitivity
        {
            get { return _dcOffset_Sensitivity; }
            set {
                if (_dcOffset_Sensitivity == value)
                {
                    return;
                }

                SetProperty(ref _dcOffset_Sensitivity, value);
            }
        }
        private ushort _dcOffset_Sensitivity;

        /// <summary>
        /// Each knob below repeats the same pair of linked setters as the DC offset knob, differing
        /// only in the fields and the property name passed to OnPropertyChanged.
        /// </summary>
        public ushort SweepExpansion_KnobColor_RGB565
        {
            get { return _sweepExpansion_KnobColor_RGB565; }
            set
            {
                if (_sweepExpansion_KnobColor_RGB565 == value)
                {
                    return;
                }

                // Equal ushorts return early, so two Color values that encode to the same 16 bits
                // leave this setter untouched.
                SetProperty(ref _sweepExpansion_KnobColor_RGB565, value);
                _sweepExpansion_KnobColor = Convert_16bit_to_ARGB(_sweepExpansion_KnobColor_RGB565);
                OnPropertyChanged("SweepExpansion_KnobColor");
            }
        }
        private ushort _sweepExpansion_KnobColor_RGB565;

        [XmlIgnore]
        public Color SweepExpansion_KnobColor
        {
            get { return _sweepExpansion_KnobColor; }
            set
            {
                if (_sweepExpansion_KnobColor == value)
                {
                    return;
                }

                SetProperty(ref _sweepExpansion_KnobColor, value);
                _sweepExpansion_KnobColor_RGB565 = Convert_ARGB_to_16bit(_sweepExpansion_KnobColor);
            }
        }
        private Color _sweepExpansion_KnobColor;

        public ushort SweepExpansion_Sensitivity
        {
            get { return _sweepExpansion_Sensitivity; }
            set
            {
                if (_sweepExpansion_Sensitivity == value)
                {
                    return;
                }

                SetProperty(ref _sweepExpansion_Sensitivity, value);
            }
        }
        private ushort _sweepExpansion_Sensitivity;

        public ushort PDAmpGain_KnobColor_RGB565
        {
            get { return _pdAmpGain_KnobColor_RGB565; }
            set
            {
                if (_pdAmpGain_KnobColor_RGB565 == value)
                {
                    return;
                }

                SetProperty(ref _pdAmpGain_KnobColor_RGB565, value);
                _pdAmpGain_KnobColor = Convert_16bit_to_ARGB(_pdAmpGain_KnobColor_RGB565);
                OnPropertyChanged("PDAmpGain_KnobColor");
            }
        }
        private ushort _pdAmpGain_KnobColor_RGB565;

        [XmlIgnore]
        public Color PDAmpGain_KnobColor
        {
            get { return _pdAmpGain_KnobColor; }
            set
            {
                if (_pdAmpGain_KnobColor == value)
                {
                    return;
                }

                SetProperty(ref _pdAmpGain_KnobColor, value);
                _pdAmpGain_KnobColor_RGB565 = Convert_ARGB_to_16bit(_pdAmpGain_KnobColor);
            }
        }
        private Color _pdAmpGain_KnobColor;

        public ushort PDAmpGain_Sensitivity
        {
            get { return _pdAmpGain_Sensitivity; }
            set
            {
                if (_pdAmpGain_Sensitivity == value)
                {
                    return;
                }

                SetProperty(ref _pdAmpGain_Sensitivity, value);
            }
        }
        private ushort _pdAmpGain_Sensitivity;

        /// <summary>
        /// The property name passed to OnPropertyChanged must exactly match the Color property's
        /// name, or bindings on Trigger_KnobColor will not refresh.
        /// </summary>
        public ushort Trigger_KnobColor_RGB565
        {
            get { return _trigger_KnobColor_RGB565; }
            set
            {
                if (_trigger_KnobColor_RGB565 == value)
                {
                    return;
                }

                SetProperty(ref _trigger_KnobColor_RGB565, value);
                _trigger_KnobColor = Convert_16bit_to_ARGB(_trigger_KnobColor_RGB565);
                OnPropertyChanged("Trigger_KnobColor");
            }
        }
        private ushort _trigger_KnobColor_RGB565;

        [XmlIgnore]
        public Color Trigger_KnobColor
        {
            get { return _trigger_KnobColor; }
            set
            {
                if (_trigger_KnobColor == value)
                {
                    return;
                }

                SetProperty(ref _trigger_KnobColor, value);
                _trigger_KnobColor_RGB565 = Convert_ARGB_to_16bit(_trigger_KnobColor);
            }
        }
        private Color _trigger_KnobColor;

        public ushort Trigger_Sensitivity
        {
            get { return _trigger_Sensitivity; }
            set
            {
                if (_trigger_Sensitivity == value)
                {
                    return;
                }

                SetProperty(ref _trigger_Sensitivity, value);
            }
        }
        private ushort _trigger_Sensitivity;

        public ushort RiseTime_KnobColor_RGB565
        {
            get { return _riseTime_KnobColor_RGB565; }
            set
            {
                if (_riseTime_KnobColor_RGB565 == value)
                {
                    return;
                }

                SetProperty(ref _riseTime_KnobColor_RGB565, value);
                _riseTime_KnobColor = Convert_16bit_to_ARGB(_riseTime_KnobColor_RGB565);
                OnPropertyChanged("RiseTime_KnobColor");
            }
        }
        private ushort _riseTime_KnobColor_RGB565;

        [XmlIgnore]
        public Color RiseTime_KnobColor
        {
            get { return _riseTime_KnobColor; }
            set
            {
                if (_riseTime_KnobColor == value)
                {
                    return;
                }

                SetProperty(ref _riseTime_KnobColor, value);
                _riseTime_KnobColor_RGB565 = Convert_ARGB_to_16bit(_riseTime_KnobColor);
            }
        }
        private Color _riseTime_KnobColor;

        public ushort RiseTime_Sensitivity
        {
            get { return _riseTime_Sensitivity; }
            set
            {
                if (_riseTime_Sensitivity == value)
                {
                    return;
                }

                SetProperty(ref _riseTime_Sensitivity, value);
            }
        }
        private ushort _riseTime_Sensitivity;

        public ushort Amplitude_KnobColor_RGB565
        {
            get { return _amplitude_KnobColor_RGB565; }
            set
            {
                if (_amplitude_KnobColor_RGB565 == value)
                {
                    return;
                }

                SetProperty(ref _amplitude_KnobColor_RGB565, value);
                // As with the other knobs, the Color produced here always has alpha 255, whatever
                // alpha was set on Amplitude_KnobColor before.
                _amplitude_KnobColor = Convert_16bit_to_ARGB(_amplitude_KnobColor_RGB565);
                OnPropertyChanged("Amplitude_KnobColor");
            }
        }
        private ushort _amplitude_KnobColor_RGB565;

        [XmlIgnore]
        public Color Amplitude_KnobColor
        {
            get { return _amplitude_KnobColor; }
            set
            {
                if (_amplitude_KnobColor == value)
                {
                    return;
                }

                SetProperty(ref _amplitude_KnobColor, value);
                _amplitude_KnobColor_RGB565 = Convert_ARGB_to_16bit(_amplitude_KnobColor);
            }
        }
        private Color _amplitude_KnobColor;

        public ushort Amplitude_Sensitivity
        {
            get { return _amplitude_Sensitivity; }
            set
            {
                if (_amplitude_Sensitivity == value)
                {
                    return;
                }

                SetProperty(ref _amplitude_Sensitivity, value);
            }
        }
        private ushort _amplitude_Sensitivity;


        /// <summary>
        /// Expands a packed RGB565 value into an opaque Color. For example, 0xF800 gives R5 = 31,
        /// which becomes R8 = 248, so the result is (255, 248, 0, 0).
        /// </summary>
        Color Convert_16bit_to_ARGB(ushort color_16)
        {
            // Layout: bits 15 to 11 are red, bits 10 to 5 are green, bits 4 to 0 are blue.
            const ushort R_Mask = 0xF800;
            const ushort G_Mask = 0x07E0;
            const ushort B_Mask = 0x001F;
            byte R5 = (byte)((color_16 & R_Mask) >> 11);
            byte G6 = (byte)((color_16 & G_Mask) >> 5);
            byte B5 = (byte)((color_16 & B_Mask));
            // Shifting left fills the low bits with zero, so channel maxima are 248, 252 and 248.
            // For example, 0xFFFF becomes (255, 248, 252, 248), not white.
            byte R8 = (byte)(R5 << 3);
            byte G8 = (byte)(G6 << 2);
            byte B8 = (byte)(B5 << 3);
            return Color.FromArgb(255, R8, G8, B8);
        }

        /// <summary>
        /// Packs a Color into RGB565 by keeping the top 5, 6 and 5 bits of R, G and B. For example,
        /// (200, 100, 50) gives R5 = 25, G6 = 25 and B5 = 6, which is 25&lt;&lt;11 | 25&lt;&lt;5 |
        /// 6 = 0xCB26. Converting that back yields (200, 100, 48), so blue loses its low bits.
        /// </summary>
        ushort Convert_ARGB_to_16bit(Color color_ARGB)
        {
            byte R8 = color_ARGB.R;
            byte G8 = color_ARGB.G;
            byte B8 = color_ARGB.B;
            ushort R5 = (ushort)(R8 >> 3);
            ushort G6 = (ushort)(G8 >> 2);
            ushort B5 = (ushort)(B8 >> 3);
            // Alpha is not read, so transparency cannot be stored in the 16-bit form.
            return (ushort)((R5 << 11) | (G6 << 5) | (B5));
        }
    }
}
